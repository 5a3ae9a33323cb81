/*
 * Holds the user's projects: ProjectDB is the SQLite row with the key as text, and FromDB parses
 * it into a Guid, throwing on a null or malformed key.
 */
using System;
using SQLite;

namespace TodoREST
{
    public class ProjectDB
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string ProjectId { get; set; }
        public string ProjectName { get; set; }
    }

    public class ProjectItem
    {
        public Guid ProjectId { get; set; }
        public string ProjectName { get; set; }

        public static ProjectItem FromDB(ProjectDB x)
        {
            return new ProjectItem { ProjectId = Guid.Parse(x.ProjectId), ProjectName = x.ProjectName };
        }
    }
}
