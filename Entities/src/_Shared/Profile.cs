/*
 * A profile id with the system name, the system id and a description.
 */
namespace Entities._Shared
{
    public class Profile
    {
        public int IdProfile { get; set; }
        public string system { get; set; }
        public int idSystem { get; set; }
        public string description { get; set; }
    }
}
