/*
 * Holds one name string, which can be read or written through the public field or the FullName
 * property.
 */
namespace RSyncTray
{
    public class ExcludeList
    {
        public string fullName;
        public string FullName
        {
            get
            {
                return fullName;
            }
            set
            {
                fullName = value;
            }
        }
    }
}
