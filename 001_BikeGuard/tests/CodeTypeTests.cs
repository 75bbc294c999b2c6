/*
 * Tests the code type lists. Available codes refuse a duplicate, refuse deletion while a bike uses
 * them, and refuse being saved again after deletion. Code types can be switched off, which moves
 * them between the active and inactive lists.
 */
using System.Linq;
using BikeGuard.Core;
using BikeGuard.Models.Bikes;
using Xunit;

namespace BikeGuard.Tests
{
    public class CodeTypeTests
    {
        [Fact]
        public void AvailableCodeType_SaveRefusesDuplicateAndDeleteRefusesCodeInUse()
        {
            TestDatabase.Create();
            TestDatabase.LogOnAdmin();

            var code = new AvailableCodeType { Code = "DataDot", CodeMicro = "MC-F1", Active = true };
            code.Save();
            Assert.True(AvailableCodeType.GetByID(code.ID.Value).ActiveCodeType);
            // The same Code and CodeMicro pair can be saved only once.
            Assert.Throws<ExceptionValidate>(() => new AvailableCodeType { Code = "DataDot", CodeMicro = "MC-F1" }.Save());
            new AvailableCodeType { Code = "MicroPoint", CodeMicro = "MC-X", Active = false }.Save();
            // Load returns only active entries, while Data lists all of them.
            Assert.Equal(new[] { "MC-F1" }, AvailableCodeTypes.Load().Select(p => p.CodeMicro));
            Assert.Equal(2, new AvailableCodeTypes().Data.Count);

            // This bike's CodeMicro is "MC-F1", so the first code counts as in use.
            BikeTests.NewBike("F1", "Svoboda", "OP1");
            Assert.Throws<ExceptionValidate>(() => AvailableCodeType.Delete(code.ID.Value));
            var unused = new AvailableCodeTypes().Data.Single(p => p.CodeMicro == "MC-X");
            AvailableCodeType.Delete(unused.ID.Value);
            Assert.Null(AvailableCodeType.GetByID(unused.ID.Value));
            // Saving an entry whose row has been deleted is refused as well.
            Assert.Throws<ExceptionValidate>(() => unused.Save());
        }

        [Fact]
        public void CodeType_SaveChangesActivation()
        {
            TestDatabase.Create();

            // Switches off one of the seeded code types.
            new CodeType { Code = "MicroPoint", Active = false }.Save();

            Assert.Equal(new[] { "DataDot" }, CodeTypes.Load().Select(p => p.Code));
            // Load(false) returns the inactive types, the opposite of the default Load().
            Assert.Equal(new[] { "MicroPoint" }, CodeTypes.Load(false).Select(p => p.Code));
            Assert.Equal(2, new CodeTypes().Data.Count);
        }
    }
}
