/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace talleto
{
    public class MyClass
    {
        public MyClass()
        {
        }
    }
}
