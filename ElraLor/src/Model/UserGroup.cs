/*
 * User group with a name and a group type; User reads the type's name as its role.
 */
namespace ElraLor.Model
{
    public class UserGroup
    {
        public string Name { get; set; }
        public GroupType GroupType { get; set; }
    }

    public class GroupType
    {
        public string Name { get; set; }
    }
}
