/*
 * Keeps the program's projects and parcels in one SQLite file beside the executable, building its
 * tables from Schema.sql the first time the file is missing. Every public method runs its SQL
 * through Command, which binds positional @p0, @p1… values and attaches the current transaction.
 * Reads are copied into lists before the reader closes, and Project and Property rows come back
 * with NULL text turned into empty strings. Writes stay in the pending transaction until
 * SaveChanges commits them or DiscardChanges rolls them back, and each of those starts a fresh
 * transaction at once.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace SurveyStats
{
    /// <summary>
    /// The SQLite data layer. One connection stays open with one pending transaction, so every
    /// change waits for SaveChanges or is dropped by DiscardChanges.
    /// </summary>
    public class DB
    {
        // The parcel columns, in the order the handlers pass the fields.
        private static readonly string[] fields = { "District", "Section", "Lot", "Map", "Block", "Parcel", "Area",
            "DeedBook", "DeedPage", "PlatBook", "PlatPage", "Chain", "Name", "Care", "Address", "City", "State", "Zip" };

        /// <summary>
        /// The LEFT JOIN keeps a project whose CountyID matches no county; its County column is
        /// then NULL, which ReadProject turns into an empty string. The four columns are read by
        /// position in ReadProject.
        /// </summary>
        private const string projectSelect = "SELECT Project.ID, Project.PI, County.Name, Project.Date FROM Project " +
            "LEFT JOIN County ON County.ID = Project.CountyID";

        private SQLiteConnection connection;
        /// <summary>
        /// Replaced after each commit or rollback; Command picks up whichever transaction is
        /// current.
        /// </summary>
        private SQLiteTransaction transaction;

        public DB()
        {
            string file = Path.Combine(ApplicationFolders.AppExecutable, "SurveyStats.db");
            // Checked before Open, because opening a missing SQLite file creates it empty and the
            // check would then never see a new database.
            bool isNew = !File.Exists(file);
            connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = file }.ConnectionString);
            connection.Open();
            if (isNew)
            {
                // Without a transaction the schema is committed at once.
                Execute(File.ReadAllText(Path.Combine(ApplicationFolders.AppExecutable, "Schema.sql")));
            }
            // Started only after the schema has run, so every later command lands in a
            // transaction.
            Begin();
        }

        // ReadCommitted begins a deferred transaction, which takes no lock until it reads or
        // writes, so another connection can still open the file.
        private void Begin()
        {
            transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);
        }

        public void SaveChanges()
        {
            transaction.Commit();
            // If Commit throws, Begin is not reached and the old, finished transaction stays in
            // the field.
            Begin();
        }

        public void DiscardChanges()
        {
            transaction.Rollback();
            Begin();
        }

        private SQLiteCommand Command(string sql, params object[] values)
        {
            SQLiteCommand command = new SQLiteCommand(sql, connection, transaction);
            // Values bind by position, so the first value is @p0 and the SQL must use these names.
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i]);
            return command;
        }

        private int Execute(string sql, params object[] values)
        {
            using (SQLiteCommand command = Command(sql, values))
                return command.ExecuteNonQuery();
        }

        private List<T> Query<T>(System.Func<SQLiteDataReader, T> read, string sql, params object[] values)
        {
            // The whole result is read into the list before the reader and command are disposed,
            // so callers may run other commands while looping over it.
            List<T> list = new List<T>();
            using (SQLiteCommand command = Command(sql, values))
            using (SQLiteDataReader reader = command.ExecuteReader())
                while (reader.Read())
                    list.Add(read(reader));
            return list;
        }

        private static Project ReadProject(SQLiteDataReader reader)
        {
            // PI is read without a NULL check, unlike County and Date.
            return new Project
            {
                ID = reader.GetInt32(0),
                PI = reader.GetString(1),
                County = reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
                Date = reader.IsDBNull(3) ? string.Empty : reader.GetString(3)
            };
        }

        public List<string> GetCounties()
        {
            // NOCASE sorts without regard to case: Decatur comes before DeKalb because "dec"
            // precedes "dek", while a binary sort would put "DeK" first since 'K' sorts before
            // 'c'.
            return Query(reader => reader.GetString(0), "SELECT Name FROM County ORDER BY Name COLLATE NOCASE");
        }

        public bool ProjectExists(string pi)
        {
            return GetProject(pi) != null;
        }

        public void AddProject(string pi, string county, string date)
        {
            // The county is found by name inside the insert; a name that matches no county makes
            // the subquery yield NULL for CountyID.
            Execute("INSERT INTO Project (PI, CountyID, Date) VALUES (@p0, (SELECT ID FROM County WHERE Name = @p1), @p2)",
                pi, county, date);
        }

        public Project GetProject(string pi)
        {
            // FirstOrDefault gives null when no project has that PI, which ProjectExists relies
            // on.
            return Query(ReadProject, projectSelect + " WHERE Project.PI = @p0", pi).FirstOrDefault();
        }

        public List<Project> GetProjects()
        {
            return Query(ReadProject, projectSelect + " ORDER BY Project.ID");
        }

        /// <summary>
        /// sort is one of the open dialog's fixed names: Project.PI, County.Name or Project.Date.
        /// </summary>
        public List<Project> GetProjects(string sort, bool direction)
        {
            // Ties on the chosen column fall back to Project.ID, so projects in the same county
            // keep a fixed order.
            return Query(ReadProject, projectSelect + " ORDER BY " + sort + (direction ? " DESC" : " ASC") + ", Project.ID");
        }

        /// <summary>
        /// The project's parcels, kept to those where any field holds search (ignoring case) when
        /// search is not empty. sort is one of MainWindow's fixed "Property.X" names, or empty for
        /// the order in which they were added; direction true is descending.
        /// </summary>
        public List<Property> GetProperties(string pi, string search = null, string sort = null, bool direction = false)
        {
            // ID is column 0 and the parcel fields follow in the order of fields, so reader column
            // i holds fields[i - 1].
            string sql = "SELECT ID, " + string.Join(", ", fields) +
                " FROM Property WHERE ProjectID = (SELECT ID FROM Project WHERE PI = @p0)";
            if (!string.IsNullOrEmpty(search))
                sql += " AND (" + string.Join(" OR ", fields.Select(f => "instr(lower(Property." + f + "), lower(@p1)) > 0")) + ")";
            // For example, sort "Property.Zip" with direction true gives "ORDER BY Property.Zip
            // DESC, Property.ID"; an empty sort gives "ORDER BY Property.ID" and ignores
            // direction.
            sql += " ORDER BY " + (string.IsNullOrEmpty(sort) ? "" : sort + (direction ? " DESC" : " ASC") + ", ") + "Property.ID";
            return Query(reader =>
            {
                // Columns 1 to 18 become v[0] to v[17]; a NULL column becomes an empty string.
                string[] v = Enumerable.Range(1, fields.Length).Select(i => reader.IsDBNull(i) ? string.Empty : reader.GetString(i)).ToArray();
                return new Property
                {
                    ID = reader.GetInt32(0),
                    District = v[0], Section = v[1], Lot = v[2], Map = v[3], Block = v[4], Parcel = v[5], Area = v[6],
                    DeedBook = v[7], DeedPage = v[8], PlatBook = v[9], PlatPage = v[10], Chain = v[11], Name = v[12],
                    Care = v[13], Address = v[14], City = v[15], State = v[16], Zip = v[17]
                };
            }, sql, pi, search);
        }

        public void AddProperty(string pi, string district, string section, string lot, string map, string block,
            string parcel, string area, string deedBook, string deedPage, string platBook, string platPage,
            string chain, string name, string care, string address, string city, string state, string zip)
        {
            // @p0 carries pi for the project lookup and @p1 to @p18 carry the fields, so the
            // argument order must match fields.
            Execute("INSERT INTO Property (ProjectID, " + string.Join(", ", fields) + ") VALUES ((SELECT ID FROM Project WHERE PI = @p0), " +
                string.Join(", ", Enumerable.Range(1, fields.Length).Select(i => "@p" + i)) + ")",
                pi, district, section, lot, map, block, parcel, area, deedBook, deedPage, platBook, platPage,
                chain, name, care, address, city, state, zip);
        }

        /// <summary>
        /// id is the parcel's ID as text; only that parcel of project pi changes.
        /// </summary>
        public void UpdateProperty(string pi, string id, string district, string section, string lot, string map, string block,
            string parcel, string area, string deedBook, string deedPage, string platBook, string platPage,
            string chain, string name, string care, string address, string city, string state, string zip)
        {
            // Builds "District = @p2" through "Zip = @p19", leaving @p0 for pi and @p1 for the ID.
            // int.Parse throws on an id that is not a whole number.
            Execute("UPDATE Property SET " + string.Join(", ", fields.Select((f, i) => f + " = @p" + (i + 2))) +
                " WHERE ID = @p1 AND ProjectID = (SELECT ID FROM Project WHERE PI = @p0)",
                pi, int.Parse(id), district, section, lot, map, block, parcel, area, deedBook, deedPage, platBook, platPage,
                chain, name, care, address, city, state, zip);
        }

        public void DeleteProperty(int id)
        {
            // Matches on ID alone, with no project check, unlike UpdateProperty.
            Execute("DELETE FROM Property WHERE ID = @p0", id);
        }
    }
}
