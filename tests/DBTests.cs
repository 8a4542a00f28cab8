/*
 * Drives DB as the window handlers do: creating, listing and sorting projects, and adding,
 * updating, deleting, searching, sorting and copying parcels. The static constructor deletes the
 * database file first, so the shared DB builds a fresh schema. Each test uses its own PI prefix,
 * so rows left by other tests do not upset its checks. Most tests never commit, and their rows
 * stay in the one open transaction. The last test commits and rolls back, then opens a second
 * connection on the same file to see what was really stored.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace SurveyStats.Tests
{
    /// <summary>
    /// The jobs of the main window and its dialogs, called on DB the way their handlers call it.
    /// One class, so the tests share one DB and run one after another.
    /// </summary>
    public class DBTests
    {
        private static readonly DB db;

        static DBTests()
        {
            // File.Delete does nothing when the file is missing. Either way, the DB constructor
            // then finds no file and runs Schema.sql.
            File.Delete(Path.Combine(ApplicationFolders.AppExecutable, "SurveyStats.db"));
            db = new DB();
        }

        // Adds a parcel whose every field holds its own value: tag + field name.
        private static void AddParcel(string pi, string tag)
        {
            db.AddProperty(pi, tag + "District", tag + "Section", tag + "Lot", tag + "Map", tag + "Block", tag + "Parcel",
                tag + "Area", tag + "DeedBook", tag + "DeedPage", tag + "PlatBook", tag + "PlatPage", tag + "Chain",
                tag + "Name", tag + "Care", tag + "Address", tag + "City", tag + "State", tag + "Zip");
        }

        private static string[] Names(string pi, string search = null, string sort = null, bool direction = false)
        {
            return db.GetProperties(pi, search, sort, direction).Select(p => p.Name).ToArray();
        }

        [Fact]
        public void NewProject()
        {
            var counties = db.GetCounties();
            // The fresh schema is expected to seed exactly 159 counties.
            Assert.Equal(159, counties.Count);
            Assert.True(counties.IndexOf("Decatur") < counties.IndexOf("DeKalb"));
            // Passes the stored spelling of the name, so the subquery in AddProject finds the
            // county.
            db.AddProject("NEW-1", counties[counties.IndexOf("Fulton")], "3/4/2026");
            Assert.True(db.ProjectExists("NEW-1"));
            Assert.False(db.ProjectExists("NEW-2"));
            Project project = db.GetProject("NEW-1");
            Assert.Equal("Fulton", project.County);
            Assert.Equal("3/4/2026", project.Date);
            Assert.Null(db.GetProject("NEW-2"));
        }

        [Fact]
        public void OpenProject()
        {
            db.AddProject("OPEN-1", "Cobb", "1/1/2026");
            db.AddProject("OPEN-2", "Appling", "1/2/2026");
            db.AddProject("OPEN-3", "Worth", "1/3/2026");
            // Filters by prefix because the table also holds other tests' projects. ID order is
            // expected to match the order in which they were added.
            string[] added = db.GetProjects().Select(p => p.PI).Where(pi => pi.StartsWith("OPEN")).ToArray();
            Assert.Equal(new[] { "OPEN-1", "OPEN-2", "OPEN-3" }, added);
            Assert.Equal("Cobb", db.GetProjects().Single(p => p.PI == "OPEN-1").County);
            string[] descending = db.GetProjects("County.Name", true).Select(p => p.County).ToArray();
            // Without NOCASE, SQLite compares county names by binary value, which the ordinal
            // comparer mirrors for these names.
            Assert.Equal(descending.OrderByDescending(c => c, System.StringComparer.Ordinal), descending);
            // Counts projects from every test, so no project in the table may have a county that
            // sorts after Worth.
            Assert.Equal("Worth", descending.First());
            Assert.Equal("Appling", db.GetProjects("County.Name", false).First().County);
        }

        [Fact]
        public void AddKeepsEveryFieldInPlace()
        {
            db.AddProject("ADD-1", "Bibb", "1/1/2026");
            AddParcel("ADD-1", "a");
            // An empty search adds no filter, and an empty sort orders by ID alone.
            Property p = db.GetProperties("ADD-1", "", "", true).Single();
            Assert.Equal(new[] { "aDistrict", "aSection", "aLot", "aMap", "aBlock", "aParcel", "aArea", "aDeedBook", "aDeedPage",
                "aPlatBook", "aPlatPage", "aChain", "aName", "aCare", "aAddress", "aCity", "aState", "aZip" },
                new[] { p.District, p.Section, p.Lot, p.Map, p.Block, p.Parcel, p.Area, p.DeedBook, p.DeedPage,
                p.PlatBook, p.PlatPage, p.Chain, p.Name, p.Care, p.Address, p.City, p.State, p.Zip });
        }

        [Fact]
        public void UpdateChangesOnlyThatParcel()
        {
            db.AddProject("UPD-1", "Bibb", "1/1/2026");
            AddParcel("UPD-1", "a");
            AddParcel("UPD-1", "b");
            Property first = db.GetProperties("UPD-1").First();
            // The values "1" to "18" go to District through Zip in order, with Name set to
            // "Smith".
            db.UpdateProperty("UPD-1", first.ID.ToString(), "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12",
                "Smith", "14", "15", "16", "17", "18");
            // The updated parcel keeps its ID, so it still comes first in ID order; the other
            // parcel's name is unchanged.
            Assert.Equal(new[] { "Smith", "bName" }, Names("UPD-1"));
            Property changed = db.GetProperties("UPD-1").First();
            Assert.Equal("1", changed.District);
            Assert.Equal("18", changed.Zip);
            Assert.Equal("bDistrict", db.GetProperties("UPD-1").Last().District);
        }

        [Fact]
        public void RemoveDeletesTheParcel()
        {
            db.AddProject("DEL-1", "Bibb", "1/1/2026");
            AddParcel("DEL-1", "a");
            AddParcel("DEL-1", "b");
            db.DeleteProperty(db.GetProperties("DEL-1").First().ID);
            Assert.Equal(new[] { "bName" }, Names("DEL-1"));
        }

        [Fact]
        public void SearchLooksInEveryFieldIgnoringCase()
        {
            db.AddProject("FIND-1", "Bibb", "1/1/2026");
            AddParcel("FIND-1", "a");
            AddParcel("FIND-1", "b");
            // "bplatp" occurs only in "bplatpage"; parcel a holds "aplatpage", so only parcel b
            // matches.
            Assert.Equal(new[] { "bName" }, Names("FIND-1", "BPLATP"));
            Assert.Empty(Names("FIND-1", "nowhere"));
            Assert.Equal(2, Names("FIND-1", "").Length);
        }

        [Fact]
        public void SortDescendingThenAscending()
        {
            db.AddProject("SORT-1", "Bibb", "1/1/2026");
            AddParcel("SORT-1", "b");
            AddParcel("SORT-1", "c");
            AddParcel("SORT-1", "a");
            // The Zips are bZip, cZip and aZip in the order added. Sorting them descending gives
            // c, b, a.
            Assert.Equal(new[] { "cName", "bName", "aName" }, Names("SORT-1", "", "Property.Zip", true));
            Assert.Equal(new[] { "aName", "bName", "cName" }, Names("SORT-1", "", "Property.Zip", false));
            // With an empty sort, direction is ignored and the parcels come back in the order
            // added: b, c, a.
            Assert.Equal(new[] { "bName", "cName", "aName" }, Names("SORT-1", "", "", true));
        }

        [Fact]
        public void CopyLeavesTheSourceAsItWas()
        {
            db.AddProject("COPY-1", "Bibb", "1/1/2026");
            AddParcel("COPY-1", "a");
            AddParcel("COPY-1", "b");
            db.AddProject("COPY-2", "Bibb", "1/1/2026");
            // GetProperties has already read its rows into a list, so adding rows during the loop
            // does not disturb an open reader.
            foreach (Property p in db.GetProperties("COPY-1", "", "", true))
            {
                db.AddProperty("COPY-2", p.District, p.Section, p.Lot, p.Map, p.Block, p.Parcel, p.Area, p.DeedBook,
                    p.DeedPage, p.PlatBook, p.PlatPage, p.Chain, p.Name, p.Care, p.Address, p.City, p.State, p.Zip);
            }
            Assert.Equal(new[] { "aName", "bName" }, Names("COPY-2"));
            Assert.Equal(new[] { "aName", "bName" }, Names("COPY-1"));
            // The copies are new rows with their own IDs, not the source rows moved.
            Assert.NotEqual(db.GetProperties("COPY-1").First().ID, db.GetProperties("COPY-2").First().ID);
        }

        [Fact]
        public void SaveKeepsAndDiscardDrops()
        {
            db.AddProject("SAVE-1", "Bibb", "1/1/2026");
            AddParcel("SAVE-1", "a");
            db.SaveChanges();
            db.AddProject("GONE-1", "Bibb", "1/1/2026");
            AddParcel("SAVE-1", "b");
            // Rolls back GONE-1 and parcel b, but keeps what SaveChanges committed.
            db.DiscardChanges();
            Assert.False(db.ProjectExists("GONE-1"));
            Assert.Equal(new[] { "aName" }, Names("SAVE-1"));

            DB second = new DB();
            // Reads through a separate connection, which sees only committed rows.
            bool saved = second.ProjectExists("SAVE-1");
            int parcels = second.GetProperties("SAVE-1").Count;
            // Ends the second connection's transaction before the asserts, so a failing assert
            // cannot leave it open.
            second.DiscardChanges();
            Assert.True(saved);
            Assert.Equal(1, parcels);
        }
    }
}
