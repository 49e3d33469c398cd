/*
 * Declares an empty public class with only a parameterless constructor that does nothing.
 */
namespace MetaDataClassLibrary
{
    public class MetaDataMarker
    {
        public MetaDataMarker()
        {
        }
    }
}
