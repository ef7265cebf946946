/*
 * Pairs a parent id with a menu topic id, both plain ints.
 */
namespace Entities._Shared
{
    public class ProfilesArea
    {
        public int idParent { get; set; }
        public int IdMenuTopic { get; set; }
    }
}
