/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace ApiFactory2net8.Services
{
    public class Class1
    {              

        public Class1() { }
     

    }
}
