/*
 * Tests the editable code lists: creating, finding, listing and deleting bike types; renaming
 * manufacturers; and refusing to delete a manufacturer that a bike still uses.
 */
using System.Linq;
using BikeGuard.Core;
using BikeGuard.Models.ListCodes;
using Xunit;

namespace BikeGuard.Tests
{
    public class ListCodeTests
    {
        [Fact]
        public void BikeTypes_CreateSaveGetAndDelete()
        {
            TestDatabase.Create();
            var types = ListCodeFactory.GetBikeTypes();

            var item = types.CreateNew();
            item.Name = "Tandem";
            item.Save();
            // Saving assigns a database ID to the new item.
            Assert.True(item.ID > 0);

            types = ListCodeFactory.GetBikeTypes();
            Assert.Equal(item.ID, types.GetByName("Tandem").ID);
            // A new bike type gets the "bike" kind code by default.
            Assert.Equal("bike", ((BikeTypes.BikeType)types.GetByID(item.ID.Value)).KindCode);
            var list = types.GetDrowpDownList(true).ToList();
            // Passing true puts an empty-valued first entry in front of the data, so the list is
            // one longer.
            Assert.Equal("", list[0].Value);
            Assert.Equal(types.Data.Count() + 1, list.Count);

            types.Delete(item.ID.Value);
            Assert.Null(ListCodeFactory.GetBikeTypes().GetByName("Tandem"));
        }

        [Fact]
        public void Manufacturers_RenameAndRefuseDeletingOneInUse()
        {
            TestDatabase.Create();
            TestDatabase.LogOnAdmin();
            BikeTests.NewBike("F1", "Svoboda", "OP1");
            var manufacturers = new Manufacturers();

            var author = (Manufacturers.Manufacturer)manufacturers.GetByID(1);
            author.Name = "Author Bikes";
            author.Save();
            // A rename keeps ID 1, and the drop-down list is ordered by name.
            Assert.Equal(1, new Manufacturers().GetByName("Author Bikes").ID);
            Assert.Equal(new[] { "Author Bikes", "Britax" }, new Manufacturers().GetDrowpDownList(false).Take(2).Select(p => p.Text));

            // Manufacturer 1 is used by the saved bike and is refused, while the unused
            // manufacturer 5 can be deleted.
            Assert.Throws<ExceptionValidate>(() => manufacturers.Delete(1));
            manufacturers.Delete(5);
            Assert.Null(new Manufacturers().GetByID(5));
            // The seed data holds five countries.
            Assert.Equal(5, Helper.Countries.Data.Count);
        }
    }
}
