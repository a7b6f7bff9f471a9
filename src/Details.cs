/*
 * Shows one inventory record on an Android screen, lets the user edit, print and page through the
 * records of the current inventory, and finds or creates a record from a scanned barcode. Settings
 * come as string parameters from the database: flags, the barcode pattern, field offsets and
 * lengths or split rules, and fixed values. A scan passes the regex and Main.CheckScan, then
 * SetAssetDetails parses it, looks it up, marks or creates a record and calls RefreshDetailsForm
 * to redraw. The shared state is mAssetDB, the current record, and mInventoryAssetsDB, the ordered
 * list that navigation and the button states depend on. The spinner sets mScannerStatus and
 * mXNote, which Save writes, and when location is enabled the latest position is stamped on saved
 * records.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Widget;
using Android.OS;
using Android.App;
using Android.Locations;
using Android.Runtime;
using System.Text.RegularExpressions;
using ZXing;
using ZXing.Mobile;
using talleto.Droid.Database;
using Android.Views;
using Android.Views.InputMethods;
using Android.Content;
using Android.Graphics;

namespace talleto.Droid
{
	/// <summary>
	/// Implements ILocationListener so the activity itself receives the location updates it
	/// requests from the location manager.
	/// </summary>
	[Activity(Label = "Details")]
	class Details : Activity, ILocationListener
	{
		/// <summary>
		/// One database helper per activity instance; every parameter lookup, read and save in this
		/// class goes through it.
		/// </summary>
		TALLETODatabase database = new TALLETODatabase();
		LocationManager locationManager;
		string locationProvider;
		/// <summary>
		/// Latest position, seeded from the last known location and replaced in OnLocationChanged
		/// only while doLocation is set; while it is null, Save writes no coordinates.
		/// </summary>
		Android.Locations.Location location;
		/// <summary>
		/// Set only when the LOCATION parameter is exactly "true"; it gates provider setup,
		/// updates, the GPS toasts and the coordinates stored on Save.
		/// </summary>
		bool doLocation;
		/// <summary>
		/// Built from the REGEX parameter in OnCreate; IsMatch is not anchored, so a scan passes
		/// when the pattern matches anywhere in its text.
		/// </summary>
		Regex regex;
		MobileBarcodeScanner scanner;
		/// <summary>
		/// Records of the current inventory in the order the database returns them; Back, Forward
		/// and the button states find the current position in this list by A_ID.
		/// </summary>
		List<AssetDB> mInventoryAssetsDB;
		Spinner spinner;
		string mInventoryID;
		/// <summary>
		/// Record currently shown; Save, Print and navigation act on it and change no record while
		/// it is null.
		/// </summary>
		AssetDB mAssetDB;
		string mEquipment;
		string mScanString;
		/// <summary>
		/// Note and status chosen in the spinner, together with mScannerStatus; they stay apart
		/// from mAssetDB until Save writes them.
		/// </summary>
		string mXNote;
		string mScannerStatus;
		TextView txtRoom;
		TextView txtCompanyCode;
		TextView txtAsset;
		TextView txtSubnumber;
		EditText txtCostcenter ;
		EditText txtDescript ;
		TextView txtSpecifics;
		TextView txtCustomXNote;
		TextView txtInventarNumber;
		Button btnBack;
		Button btnFort;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.Details);

			locationManager = GetSystemService(Android.Content.Context.LocationService) as LocationManager;

			// initialize the scanner first so it can track the current context
			MobileBarcodeScanner.Initialize(Application);

			txtRoom = FindViewById<TextView>(Resource.Id.txtRoom);
			txtCompanyCode = FindViewById<TextView>(Resource.Id.txtCompanyCode);
			txtAsset = FindViewById<TextView>(Resource.Id.txtAsset);
			txtSubnumber = FindViewById<TextView>(Resource.Id.txtSubnumber);
			txtCostcenter = FindViewById<EditText>(Resource.Id.txtCostcenter);
			txtDescript = FindViewById<EditText>(Resource.Id.txtDescript);
			txtSpecifics = FindViewById<TextView>(Resource.Id.txtSpecifics);
			txtCustomXNote = FindViewById<TextView>(Resource.Id.txtCustomXNote);
			txtInventarNumber = FindViewById<TextView>(Resource.Id.txtInventarNumber);
			btnBack = FindViewById<Button>(Resource.Id.btnBack);
			btnFort = FindViewById<Button>(Resource.Id.btnFort);
			Button btnCancel = FindViewById<Button>(Resource.Id.btnCancel);
			Button btnScan = FindViewById<Button>(Resource.Id.btnScan);
			Button btnPrint = FindViewById<Button>(Resource.Id.btnPrint);
			Button btnSave = FindViewById<Button>(Resource.Id.btnSave);

			// Print starts hidden and becomes visible only when SHOWPRINTBUTTON is exactly "true";
			// any other value leaves it hidden.
			btnPrint.Visibility = ViewStates.Invisible;
			spinner = FindViewById<Spinner>(Resource.Id.spinner);
			txtCustomXNote.Visibility = ViewStates.Invisible;

			if (database.GetXvalueParameterDB("SHOWPRINTBUTTON") == "true")
			{
				btnPrint.Visibility = ViewStates.Visible;
			}
			else if (database.GetXvalueParameterDB("SHOWPRINTBUTTON") == "false")
			{
				btnPrint.Visibility = ViewStates.Invisible;
			}

			// Read before InitializeLocationManager, which checks doLocation; a value other than
			// "true" or "false" leaves the field at its default false.
			if (database.GetXvalueParameterDB("LOCATION") == "true")
			{
				doLocation = true;
			}
			else if (database.GetXvalueParameterDB("LOCATION") == "false")
			{
				doLocation = false;
			}

			InitializeLocationManager();

			// Compiled once per screen; a null or invalid pattern in the parameter makes the Regex
			// constructor throw here.
			regex = new Regex(database.GetXvalueParameterDB("REGEX"));

			// Missing extras become empty strings, so the checks below only compare against "".
			mInventoryID = Intent.GetStringExtra("InventoryID") ?? "";
			mEquipment = Intent.GetStringExtra("FromEquipmentForm") ?? "";
			// Opened from the equipment form, the cancel button takes that word as its label; it
			// still only finishes the activity.
			if (mEquipment == "Equipment")
			{
				btnCancel.Text = mEquipment;
			}
			string mChooseAssetAID = Intent.GetStringExtra("mChooseAssetAID") ?? "";
			mScanString = Intent.GetStringExtra("mScanString") ?? "";

			Title = "Details: Inventur " + mInventoryID;

			// Without an inventory id nothing is loaded, no record is shown and mInventoryAssetsDB
			// stays null.
			if (mInventoryID != "")
			{
				//from Barcode scanning this activity gets called. 
				if (mScanString != "")
				{
					// A scan handed in by the caller takes the same path as a scan made on this
					// screen; SetAssetDetails loads the inventory list itself.
					SetAssetDetails(mScanString);
				}
				else
				{
					// The list is loaded for navigation; a chosen record's id extra is converted
					// to int and used as the GetItem key, and a non-numeric extra makes
					// Convert.ToInt32 throw.
					mInventoryAssetsDB = database.GetInventoryAssetsDB(mInventoryID);
					if (mChooseAssetAID != "")
					{
						mAssetDB = database.GetItem<AssetDB>(Convert.ToInt32(mChooseAssetAID));
						RefreshDetailsForm(mAssetDB);
					}
				}
			}

			btnBack.Click += delegate
			{
				// Back moves one step only when the current asset is not first; otherwise the same
				// asset is simply redrawn, as it is when no asset is shown.
				for (int x = 0; x < mInventoryAssetsDB.Count; x++)
				{
					if (mAssetDB != null && mInventoryAssetsDB[x].A_ID == mAssetDB.A_ID && x >= 1)
					{
						mAssetDB = mInventoryAssetsDB[x - 1];
						break;
					}
				}
				RefreshDetailsForm(mAssetDB);
			};

			// Forward mirrors Back: it moves to index x + 1 only when the current record is not
			// the last. Example: with three records and the second shown, x is 1 and the third
			// becomes current.
			btnFort.Click += delegate
			{
				for (int x = 0; x < mInventoryAssetsDB.Count; x++)
				{
					if (mAssetDB != null && mInventoryAssetsDB[x].A_ID == mAssetDB.A_ID && x < mInventoryAssetsDB.Count - 1)
					{
						mAssetDB = mInventoryAssetsDB[x + 1];
						break;
					}
				}
				RefreshDetailsForm(mAssetDB);
			};

			btnPrint.Click += delegate
			{
				if (mAssetDB != null)
				{
					// Stays "0" unless the service call returns; only "1" counts as printed below.
					string printResult = "0";

					// The service address is read from SERVICE_URL on each press, so a changed
					// parameter applies without reopening the screen.
					WebReference.DataService service = new WebReference.DataService();
					service.Url = database.GetXvalueParameterDB("SERVICE_URL");
					if (Connectivity.IsConnectedtoNetwork(this))
					{
						if (Connectivity.IsReachable(service.Url, 3))
						{
							try
							{
								// Failures are swallowed on purpose; printResult stays "0" and
								// the asset is flagged for printing below.
								printResult = service.PrintbyAsset(mAssetDB.COMPANYCODE, mAssetDB.ASSET, mAssetDB.SUBNUMBER, mAssetDB.SCANNER_NAME);
							}
							catch
							{
							}
						}
						else
						{
							Toast.MakeText(this, "TALLETO-Server antwortet nicht.", ToastLength.Long).Show();
						}
					}
					else
					{
						Toast.MakeText(this, "Keine Netzwerkverbindung vorhanden.", ToastLength.Long).Show();
					}

					// Any outcome other than "1" (no network, server not reachable, an exception
					// or another reply) stores status "D" with the print note; "1" clears the note
					// and sets status "N".
					if (printResult == "1")
					{
						mAssetDB.XNOTE = "";
						mAssetDB.SCANNER_STATUS = "N";
					}
					else
					{
						mAssetDB.XNOTE = "ZUM DRUCKEN VERMERKT";
						mAssetDB.SCANNER_STATUS = "D";
					}

					// The record is saved and redrawn in both cases; mInventoryAssetsDB is not
					// reloaded here.
					database.SaveItem(mAssetDB);
					RefreshDetailsForm(mAssetDB);
				}
			};

			btnCancel.Click += delegate
			{
				Finish();
			};

			// Async handler: the code after the await runs once the scanner returns, and a null
			// result does nothing.
			btnScan.Click += async delegate
			{
				// Each press initialises the scanner again and builds a new instance, then Main
				// applies its shared options and scanner settings.
				MobileBarcodeScanner.Initialize(Application);

				scanner = new ZXing.Mobile.MobileBarcodeScanner();
				MobileBarcodeScanningOptions options = new MobileBarcodeScanningOptions();

				options = Main.SetScannerOptions(options);
				scanner = Main.SetScanner(scanner);

				//We scan the code.
				ZXing.Result result = await scanner.Scan(options);

				if (result != null)
				{
					if (regex.IsMatch(result.ToString()))
					{
						//Make sure we are nog scanning the same code twice.
						string checkMessage = Main.CheckScan(result.ToString());

						// Main.CheckScan returns "" when the code may be used; any other text is
						// shown as the reason and the scan is dropped.
						if (checkMessage == "")
						{
							SetAssetDetails(result.ToString());
						}
						else
						{
							Toast.MakeText(this, checkMessage, ToastLength.Long).Show();
						}
					}
					else
					{
						Toast.MakeText(this, "Kein passender Barcode.", ToastLength.Long).Show();
					}
				}
			};

			btnSave.Click += delegate
			{
				// The view texts and the spinner choice are copied into the shown record before it
				// is saved.
				if (mAssetDB != null)
				{
					mAssetDB.ASSET = txtAsset.Text;
					mAssetDB.SUBNUMBER = txtSubnumber.Text;
					mAssetDB.DESCRIPT = txtDescript.Text;
					mAssetDB.COSTCENTER = txtCostcenter.Text;
					mAssetDB.SCANNER_STATUS = mScannerStatus;
					mAssetDB.XNOTE = mXNote;
					// The date is stored as text in dd.MM.yyyy form.
					mAssetDB.XDATE = DateTime.Now.ToString("dd.MM.yyyy");

					// Coordinates are written only with location enabled and a position held;
					// otherwise the stored values stay.
					if (doLocation && location != null)
					{
						mAssetDB.LATITUDE = location.Latitude.ToString();
						mAssetDB.LONGITUDE = location.Longitude.ToString();
						mAssetDB.ALTITUDE = location.Altitude.ToString();
					}

					// Replaces the note set just above: with status "-" the typed text of
					// txtCustomXNote is stored, otherwise the spinner note.
					mAssetDB.XNOTE = mScannerStatus != "-" ? mXNote : txtCustomXNote.Text;

					database.SaveItem(mAssetDB);
				}
				// Reloaded so navigation and the button states see the saved values; this also
				// runs when no record is shown, and then the refresh does nothing.
				mInventoryAssetsDB = database.GetInventoryAssetsDB(mInventoryID);
				RefreshDetailsForm(mAssetDB);
			};
			// Enter moves focus on to the description. Handled is cleared only for other keys, so
			// they still reach the field as typing while Enter is consumed.
			txtCostcenter.KeyPress += (object sender, View.KeyEventArgs e) => {
				if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Enter)
				{
					txtDescript.RequestFocus();
				}
				else
				{
					e.Handled = false;
				}
			};
			txtDescript.KeyPress += (object sender, View.KeyEventArgs e) => {
				if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Enter)
				{
					// Enter in the description closes the soft keyboard for the focused window.
					InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
					imm.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.ImplicitOnly);
				}
				else
				{
					e.Handled = false;
				}
			};
			// The own-remark field is handled the same way: Enter hides the keyboard and other
			// keys pass through.
			txtCustomXNote.KeyPress += (object sender, View.KeyEventArgs e) => {
				if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Enter)
				{
					InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
					imm.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.ImplicitOnly);
				}
				else
				{
					e.Handled = false;
				}
			};
		}

		/// <summary>
		/// Maps the chosen spinner text to a status letter and a label; mAssetDB itself is not
		/// changed here.
		/// </summary>
		private void spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			spinner = (Spinner)sender;
			// Formatting with "{0}" turns a null item into "" as well.
			mXNote = string.Format("{0}", spinner.GetItemAtPosition(e.Position));

			// An empty entry keeps the shown asset's stored status and note, and a stored own
			// remark stays visible, so refreshing or saving does not wipe them.
			if (mXNote == "")
			{
				if (mAssetDB != null)
				{
					mScannerStatus = mAssetDB.SCANNER_STATUS;
					mXNote = mAssetDB.XNOTE;
					if (mAssetDB.SCANNER_STATUS == "-")
					{
						txtSpecifics.Text = "EIGENE BEMERKUNG";
						txtCustomXNote.Text = mAssetDB.XNOTE;
					}
				}
			}
			else
			{
				// Each known text gets its own status letter and hides the free-text field; only
				// EIGENE BEMERKUNG shows it, emptied for new input, and an unknown text clears
				// status and label.
				switch (mXNote)
				{
					case "":
						mScannerStatus = "";
						txtSpecifics.Text = "";
						txtCustomXNote.Visibility = ViewStates.Invisible;
						break;
					case "INVENTUR":
						mScannerStatus = "S";
						txtSpecifics.Text = "INVENTUR";
						txtCustomXNote.Visibility = ViewStates.Invisible;
						break;
					case "ENTSORGT":
						mScannerStatus = "E";
						txtSpecifics.Text = "ENTSORGT";
						txtCustomXNote.Visibility = ViewStates.Invisible;
						break;
					case "VERLUST":
						mScannerStatus = "V";
						txtSpecifics.Text = "VERLUST";
						txtCustomXNote.Visibility = ViewStates.Invisible;
						break;
					case "BESCHÄDIGT":
						mScannerStatus = "B";
						txtSpecifics.Text = "BESCHÄDIGT";
						txtCustomXNote.Visibility = ViewStates.Invisible;
						break;
					case "ZUM DRUCKEN VERMERKT":
						mScannerStatus = "D";
						txtSpecifics.Text = "ZUM DRUCKEN VERMERKT";
						txtCustomXNote.Visibility = ViewStates.Invisible;
						break;
					case "EIGENE BEMERKUNG":
						mScannerStatus = "-";
						txtSpecifics.Text = "EIGENE BEMERKUNG";
						txtCustomXNote.Text = "";
						txtCustomXNote.Visibility = ViewStates.Visible;
						break;
					default:
						mScannerStatus = "";
						txtSpecifics.Text = "";
						txtCustomXNote.Visibility = ViewStates.Invisible;
						break;
				}
			}
		}

		/// <summary>
		/// Turns a scan into key fields, finds the matching record of this inventory or makes one,
		/// marks it and shows it; an empty scan does nothing.
		/// </summary>
		private void SetAssetDetails(string pScanText)
		{
			if (!string.IsNullOrEmpty(pScanText))
			{
				bool mAssetDBFound = false;
				int mAssetID = 0;
				string companyCode = "";
				string assetNumber = "";
				string subNumber = "";
				string equipmentNumber = "";

				try
				{
					// Fixed positions are used when FIXED_SCAN_STRING_LENGTH is "true" and
					// splitting on a separator when it is "false"; any other value parses nothing,
					// leaving each field "" unless a configured fixed value applies below.
					if (database.GetXvalueParameterDB("FIXED_SCAN_STRING_LENGTH") == "true")
					{
						int companyCode_length, companyCode_offset, assetNumber_length, assetNumber_offset,
							subNumber_length, subNumber_offset, equipmentNumber_length, equipmentNumber_offset,
							maxOffset, lengthUntilMaxOffset;

						companyCode_length = Convert.ToInt32(database.GetXvalueParameterDB("COMPANY_CODE_LENGTH"));
						companyCode_offset = Convert.ToInt32(database.GetXvalueParameterDB("COMPANY_CODE_OFFSET"));
						assetNumber_length = Convert.ToInt32(database.GetXvalueParameterDB("ASSET_LENGTH"));
						assetNumber_offset = Convert.ToInt32(database.GetXvalueParameterDB("ASSET_OFFSET"));
						subNumber_length = Convert.ToInt32(database.GetXvalueParameterDB("SUBNUMBER_LENGTH"));
						subNumber_offset = Convert.ToInt32(database.GetXvalueParameterDB("SUBNUMBER_OFFSET"));
						equipmentNumber_length = Convert.ToInt32(database.GetXvalueParameterDB("EQUIPMENT_LENGTH"));
						equipmentNumber_offset = Convert.ToInt32(database.GetXvalueParameterDB("EQUIPMENT_OFFSET"));

						// Each field ends at most at the largest offset plus the largest length.
						maxOffset = Math.Max(Math.Max(companyCode_offset, assetNumber_offset), Math.Max(subNumber_offset, equipmentNumber_offset));
						lengthUntilMaxOffset = Math.Max(Math.Max(companyCode_length, assetNumber_length), Math.Max(subNumber_length, equipmentNumber_length));

						// Padding with spaces to that bound keeps every Substring inside the
						// string. Example: offsets 0, 4, 14, 18 and lengths 4, 10, 4, 8 pad to 28,
						// so a 20-character scan gives the equipment field positions 18 to 25 with
						// trailing spaces.
						pScanText = pScanText.PadRight(maxOffset + lengthUntilMaxOffset, ' ');

						companyCode = pScanText.Substring(companyCode_offset, companyCode_length);
						assetNumber = pScanText.Substring(assetNumber_offset, assetNumber_length);
						subNumber = pScanText.Substring(subNumber_offset, subNumber_length);
						equipmentNumber = pScanText.Substring(equipmentNumber_offset, equipmentNumber_length);
					}
					else if (database.GetXvalueParameterDB("FIXED_SCAN_STRING_LENGTH") == "false")
					{
						string splitParameter;

						splitParameter = database.GetXvalueParameterDB("SPLIT_PARAMETER");
						// With an empty separator this mode parses nothing.
						if (!string.IsNullOrEmpty(splitParameter))
						{
							int companyCode_location, assetNumber_location, subNumber_location, equipmentNumber_location,
								companyCode_length, assetNumber_length, subNumber_length, equipmentNumber_length;
							string[] scanStringSplit;

							companyCode_location = Convert.ToInt32(database.GetXvalueParameterDB("COMPANY_CODE_LOCATION"));
							assetNumber_location = Convert.ToInt32(database.GetXvalueParameterDB("ASSET_LOCATION"));
							subNumber_location = Convert.ToInt32(database.GetXvalueParameterDB("SUBNUMBER_LOCATION"));
							equipmentNumber_location = Convert.ToInt32(database.GetXvalueParameterDB("EQUIPMENT_LOCATION"));

							companyCode_length = Convert.ToInt32(database.GetXvalueParameterDB("COMPANY_CODE_LENGTH"));
							assetNumber_length = Convert.ToInt32(database.GetXvalueParameterDB("ASSET_LENGTH"));
							subNumber_length = Convert.ToInt32(database.GetXvalueParameterDB("SUBNUMBER_LENGTH"));
							equipmentNumber_length = Convert.ToInt32(database.GetXvalueParameterDB("EQUIPMENT_LENGTH"));

							// StringSplitOptions.None keeps empty parts, so locations stay
							// positional and count from 0. Example: with separator ";" the scan
							// "1000;4711;0" puts "4711" at location 1.
							scanStringSplit = pScanText.Split(new string[] { splitParameter }, StringSplitOptions.None);
							// A field is taken only when its part exists and is no longer than its
							// configured length; otherwise it stays "".
							if (scanStringSplit.Length > companyCode_location)
							{
								if (scanStringSplit[companyCode_location].Length <= companyCode_length)
								{
									companyCode = scanStringSplit[companyCode_location];
								}
							}

							if (scanStringSplit.Length > assetNumber_location)
							{
								if (scanStringSplit[assetNumber_location].Length <= assetNumber_length)
								{
									assetNumber = scanStringSplit[assetNumber_location];
								}
							}

							if (scanStringSplit.Length > subNumber_location)
							{
								if (scanStringSplit[subNumber_location].Length <= subNumber_length)
								{
									subNumber = scanStringSplit[subNumber_location];
								}
							}

							if (scanStringSplit.Length > equipmentNumber_location)
							{
								if (scanStringSplit[equipmentNumber_location].Length <= equipmentNumber_length)
								{
									equipmentNumber = scanStringSplit[equipmentNumber_location];
								}
							}

							// Asset and subnumber are left-padded with zeros to their lengths,
							// e.g. "4711" with length 12 becomes "000000004711".
							while (assetNumber.Length < assetNumber_length)
							{
								assetNumber = "0" + assetNumber;
							}

							while (subNumber.Length < subNumber_length)
							{
								subNumber = "0" + subNumber;
							}

							// An equipment number of "0" counts as none; a numeric one is
							// zero-padded like the asset.
							if (string.IsNullOrEmpty(equipmentNumber) || equipmentNumber == "0")
							{
								equipmentNumber = "";
							}
							if (Main.IsNumeric(equipmentNumber))
							{
								while (equipmentNumber.Length < equipmentNumber_length)
								{
									equipmentNumber = "0" + equipmentNumber;
								}
							}
						}
					}

					//Werksspezifikation berücksichtigen.
					string parameterCompanyCodeFixValue = database.GetXvalueParameterDB("COMPANY_CODE_FIX_VALUE");
					// A configured fixed value replaces the parsed company code in either mode;
					// subnumber and equipment are treated the same way below.
					if (!string.IsNullOrEmpty(parameterCompanyCodeFixValue))
					{
						companyCode = parameterCompanyCodeFixValue;
					}

					string parameterSubnumberFixValue = database.GetXvalueParameterDB("SUBNUMBER_FIX_VALUE");
					if (!string.IsNullOrEmpty(parameterSubnumberFixValue))
					{
						subNumber = parameterSubnumberFixValue;
					}

					string parameterEquipmentFixValue = database.GetXvalueParameterDB("EQUIPMENT_FIX_VALUE");
					if (!string.IsNullOrEmpty(parameterEquipmentFixValue))
					{
						equipmentNumber = parameterEquipmentFixValue;
					}
				}
				catch (Exception eDetScanText)
				{
					// A parse error, such as a non-numeric length parameter, is shown, and the
					// lookup below still runs with the fields set so far.
					Toast.MakeText(this, "Fehler: " + eDetScanText.Message, ToastLength.Long).Show();
				}

				//Daten in mAssetDB.
				mInventoryAssetsDB = database.GetInventoryAssetsDB(mInventoryID);
				if (mInventoryAssetsDB.Count > 0)
				{
					// No equipment number means a record of TYPE ASSET is wanted; otherwise TYPE
					// EQUIPMENT, with the equipment number held in DESCRIPT.
					if (equipmentNumber == "")
					{
						foreach (AssetDB item in mInventoryAssetsDB)
						{
							if (item.ASSET == assetNumber && item.SUBNUMBER == subNumber && item.TYPE == "ASSET" && item.COMPANYCODE == companyCode)
							{
								if (item.SCANNER_STATUS == "N") //Noch nicht gescannt.
								{ 
									SetAndSaveAssetDB(item);
								}
								// A match is shown even when already scanned; only records with
								// status "N" are marked and saved.
								mAssetDBFound = true;
								mAssetID = item.ID;
								break;
							}
						}
					}
					else
					{
						foreach (AssetDB item in mInventoryAssetsDB)
						{
							if (item.ASSET == assetNumber && item.SUBNUMBER == subNumber && item.DESCRIPT == equipmentNumber && item.TYPE == "EQUIPMENT" && item.COMPANYCODE == companyCode)
							{
								if (item.SCANNER_STATUS == "N") //Noch nicht gescannt.
								{ 
									SetAndSaveAssetDB(item);
								}
								mAssetDBFound = true;
								mAssetID = item.ID;
								break;
							}
						}
					}
				}

				// No record of this inventory matched, so the search widens to all stored records;
				// the next negative id is taken first so every branch below saves under it.
				if (!mAssetDBFound)
				{
					//Es konnte nichts gefunden werden,
					//daher wird ein neuer Datensatz gesucht um ggf. daraus Daten zu kopieren.
					List<AssetDB> mAssetDBs = database.GetItems<AssetDB>().ToList();
					int mCountAssetDBEquipment, mCountAssetDBAsset;

					mAssetID = database.GetNextNegativeAssetId();
					mCountAssetDBEquipment = mAssetDBs.Where(i => i.COMPANYCODE == companyCode && i.ASSET == assetNumber && i.SUBNUMBER == subNumber && i.DESCRIPT == equipmentNumber && i.TYPE == "EQUIPMENT").Count();
					mCountAssetDBAsset = mAssetDBs.Where(i => i.COMPANYCODE == companyCode && i.ASSET == assetNumber && i.SUBNUMBER == subNumber && i.TYPE == "ASSET").Count();
					
					// Order of choice: a matching equipment record, then for an asset scan a
					// matching asset with a non-empty description, then any matching asset, else a
					// new record. An equipment scan without an equipment match gets a new
					// EQUIPMENT record even when an asset matches.
					if (mAssetDBs.Count > 0 && mCountAssetDBEquipment > 0)
					{
						foreach (AssetDB item in mAssetDBs)
						{
							if (item.COMPANYCODE == companyCode && item.ASSET == assetNumber && item.SUBNUMBER == subNumber && item.DESCRIPT == equipmentNumber && item.TYPE == "EQUIPMENT")
							{
								// The matched row itself is changed and saved under the new id,
								// not a separate copy.
								SetAndSaveAssetDB(item, mAssetID);
								break;
							}
						}
					}
					else if (mAssetDBs.Count > 0 && mCountAssetDBAsset > 0 && equipmentNumber == "")
					{
						AssetDB mAssetDBScanCode = mAssetDBs.Where(i => i.COMPANYCODE == companyCode && i.ASSET == assetNumber && i.SUBNUMBER == subNumber && i.TYPE == "ASSET" && i.DESCRIPT.Length > 0).FirstOrDefault();
						if (mAssetDBScanCode != null)
						{
							SetAndSaveAssetDB(mAssetDBScanCode, mAssetID);
						}
						else
						{
							foreach (AssetDB item in mAssetDBs)
							{
								if (item.COMPANYCODE == companyCode && item.ASSET == assetNumber && item.SUBNUMBER == subNumber && item.TYPE == "ASSET")
								{
									SetAndSaveAssetDB(item, mAssetID);
									break;
								}
							}
						}
					}

					//Nichts gefunden, alles neu erstellen.
					else
					{
						// A new record holds only the parsed keys, this inventory, the SCANNERNAME
						// parameter, status "G", note INVENTUR and the date; room, cost center and
						// the rest stay unset.
						string newType = equipmentNumber == "" ? "ASSET" : "EQUIPMENT";

						database.SaveItem(new AssetDB
						{
							ID = mAssetID,
							ASSET = assetNumber,
							SUBNUMBER = subNumber,
							COMPANYCODE = companyCode,
							DESCRIPT = equipmentNumber,
							INVENTORY_ID = mInventoryID,
							SCANNER_NAME = database.GetXvalueParameterDB("SCANNERNAME"),
							TYPE = newType,
							SCANNER_STATUS = "G",
							XNOTE = "INVENTUR",
							XDATE = DateTime.Now.ToString("dd.MM.yyyy"),
						});
					}
				}

				mInventoryAssetsDB = database.GetInventoryAssetsDB(mInventoryID);
				// Found by id in the reloaded list; if no row matches, mAssetDB becomes null and
				// the form keeps its old values.
				mAssetDB = mInventoryAssetsDB.Where(i => i.ID == mAssetID).FirstOrDefault();

				if (mAssetDB != null)
				{
					RefreshDetailsForm(mAssetDB);
				}
			}
		}

		/// <summary>
		/// Copies a record into the views, resets the spinner and sets Back and Forward from the
		/// record's place in mInventoryAssetsDB; a null record changes nothing.
		/// </summary>
		private void RefreshDetailsForm(AssetDB pAssetDB)
		{
			if (pAssetDB != null)
			{
				// Removed first, so each refresh leaves exactly one handler.
				spinner.ItemSelected -= spinner_ItemSelected;
				spinner.ItemSelected += spinner_ItemSelected;
				// A new adapter from the xnote_array resource is set on every refresh.
				ArrayAdapter adapter = ArrayAdapter.CreateFromResource(this, Resource.Array.xnote_array, Android.Resource.Layout.SimpleSpinnerItem);
				adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
				spinner.Adapter = adapter;
				txtRoom.Text = pAssetDB.ROOM;
				txtCompanyCode.Text = pAssetDB.COMPANYCODE;
				txtAsset.Text = pAssetDB.ASSET;
				txtSubnumber.Text = pAssetDB.SUBNUMBER;
				txtInventarNumber.Text = pAssetDB.INVENT_NO;
				txtCostcenter.Text = pAssetDB.COSTCENTER;
				txtDescript.Text = pAssetDB.DESCRIPT;
				txtSpecifics.Text = pAssetDB.XNOTE;

				// Status "-" marks a free-text remark: the label shows EIGENE BEMERKUNG and the
				// stored note goes into the visible text field.
				if (pAssetDB.SCANNER_STATUS == "-")
				{
					txtSpecifics.Text = "EIGENE BEMERKUNG";
					txtCustomXNote.Text = pAssetDB.XNOTE;
					txtCustomXNote.Visibility = ViewStates.Visible;
				}
				else
				{
					txtCustomXNote.Visibility = ViewStates.Invisible;
				}

				// The record's A_ID is compared with the list's ends. Example: with three records,
				// the first disables Back, the third disables Forward and the second enables both;
				// a single record disables both.
				if (mInventoryAssetsDB != null)
				{
					if (mInventoryAssetsDB.Count == 1)
					{
						btnBack.Enabled = false;
						btnBack.SetTextColor(Color.Gray);
						btnFort.Enabled = false;
						btnFort.SetTextColor(Color.Gray);
					}
					else
					{
						if (pAssetDB.A_ID == mInventoryAssetsDB.First().A_ID)
						{
							btnBack.Enabled = false;
							btnBack.SetTextColor(Color.Gray);
							btnFort.Enabled = true;
							btnFort.SetTextColor(Color.Black);
						}
						else if (pAssetDB.A_ID == mInventoryAssetsDB.Last().A_ID)
						{
							btnBack.Enabled = true;
							btnBack.SetTextColor(Color.Black);
							btnFort.Enabled = false;
							btnFort.SetTextColor(Color.Gray);
						}
						else
						{
							btnBack.Enabled = true;
							btnBack.SetTextColor(Color.Black);
							btnFort.Enabled = true;
							btnFort.SetTextColor(Color.Black);
						}
					}
				}
			}
		}

		//Das Feld SCANNER_STATUS wird auf Scan gesetzt.
		private void SetAndSaveAssetDB(AssetDB pItem)
		{
			// Called only for records of this inventory whose status was "N"; a null item is
			// ignored.
			if (pItem != null)
			{
				pItem.SCANNER_STATUS = "S";
				pItem.XNOTE = "INVENTUR";
				pItem.XDATE = DateTime.Now.ToString("dd.MM.yyyy");
				database.SaveItem(pItem);
			}
		}

		//Wenn es für eine bestehenden Eintrag ein neuer Datensatz benötigt wird,
		//wird die Seriennummer und die InventoryID geändert, der Status wird auf Scan gesetzt.
		private void SetAndSaveAssetDB(AssetDB pItem, int pItemID)
		{
			// The caller's object moves into this inventory under the given id, and the save
			// writes it with A_ID set to 0; a null item is ignored.
			if (pItem != null)
			{
				pItem.A_ID = 0; //neue Seriennummer
				pItem.ID = pItemID;
				pItem.INVENTORY_ID = mInventoryID;
				pItem.SCANNER_STATUS = "G"; //gescannt und neue Daten
				pItem.XNOTE = "INVENTUR";
				pItem.XDATE = DateTime.Now.ToString("dd.MM.yyyy");
				database.SaveItem(pItem);
			}
		}

		public void OnLocationChanged(Android.Locations.Location pLocation)
		{
			// Positions are kept only with location enabled, and Save checks the flag as well.
			if (doLocation)
			{
				location = pLocation;
			}
		}

		public void OnProviderDisabled(string provider)
		{
			// Both provider toasts appear only with location enabled.
			if (doLocation) //Nur anzeigen wenn man per Location nachsehen will.
			{
				Toast.MakeText(this, "GPS ist deaktiviert.", ToastLength.Long).Show();
			}
		}

		public void OnProviderEnabled(string provider)
		{
			if (doLocation)
			{
				Toast.MakeText(this, "GPS ist aktiviert.", ToastLength.Long).Show();
			}
		}

		public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras) { }

		/// <summary>
		/// Picks the best enabled provider for coarse accuracy and medium power; with none, a toast
		/// is shown and no updates are requested.
		/// </summary>
		private void InitializeLocationManager()
		{
			if (doLocation)
			{
				Criteria locationCriteria = new Criteria();

				locationCriteria.Accuracy = Accuracy.Coarse;
				locationCriteria.PowerRequirement = Power.Medium;

				locationProvider = locationManager.GetBestProvider(locationCriteria, true);

				if (locationProvider != null)
				{
					// The last known position lets Save stamp coordinates before the first update
					// arrives; it may be null.
					location = locationManager.GetLastKnownLocation(locationProvider);
					// Updates are requested with a minimum of 1000 ms and 1 m between them.
					locationManager.RequestLocationUpdates(locationProvider, 1000, 1, this);
					return;
				}

				Toast.MakeText(this, "Keine Lokation-Provider vorhanden. Ist GPS aktiviert?", ToastLength.Long).Show();
			}
		}

		protected override void OnResume()
		{
			base.OnResume();
			if (doLocation)
			{
				// On resume the same listener asks again with 3000 ms and 10 m; a request for the
				// same listener replaces the earlier one from OnCreate.
				if (locationProvider != null && locationManager.IsProviderEnabled(locationProvider))
				{
					locationManager.RequestLocationUpdates(locationProvider, 3000, 10, this); //(int: time, int:distance-default 10), 
				}
				else
				{
					Toast.MakeText(this, "Keine Lokation-Provider vorhanden. Ist GPS aktiviert?", ToastLength.Long).Show();
				}
			}
		}

		protected override void OnStart()
		{
			base.OnStart();
		}

		protected override void OnPause()
		{
			base.OnPause();
			// Updates stop whenever the screen pauses and are requested again in OnResume only if
			// a provider is set and enabled.
			locationManager.RemoveUpdates(this);
		}

		protected override void OnStop()
		{
			base.OnStop();
		}
	}
}
