/*
 * Checks the data files the program loads and the licence calls that read the server's answer.
 * ListsDB and DB look up tab-separated files by a name built from a series or type name plus a
 * language suffix, so the tests run once per language. The tests check the diameter series, the
 * preset tables behind each dialog, how preset cells are parsed, and what the licence calls return
 * when no answer comes. One test writes a file into the DB folder beside the test assembly before
 * reading it, so that folder must exist and be writable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
namespace Stokes.Tests
{
    public class DataTests
    {
        [Fact]
        public void DiameterSeriesAreShippedInAscendingMetres()
        {
            foreach (var lang in new[] { "en", "ru" })
            {
                var series = ListsDB.GetDictionary("Diameters_" + lang + ".tsv");
                Assert.Equal(5, series.Count);
                // A series passes only when it is sorted ascending and every value lies between
                // 0.01 and 0.6, a range that fits diameters in metres.
                Assert.All(series.Values, s => { Assert.Equal(s.OrderBy(d => d), s); Assert.All(s, d => Assert.InRange(d, 0.01, 0.6)); });
            }
        }

        [Fact]
        public void PresetsHoldSiValuesOfTheDialogsBoxes()
        {
            var boxes = new Dictionary<Type, string[]>
            {
                { typeof(Pipe), new[] { "Roughness", "Max_Speed" } },
                { typeof(Source), new[] { "OutputPressure", "Max_Debit" } },
                { typeof(Consumer), new[] { "Qself", "Min_InputPressure", "Max_InputPressure" } },
                { typeof(Splitter), new[] { "Min_InputPressure", "Max_InputPressure" } },
                { typeof(Reductor), new[] { "OutputPressure", "Max_Debit", "Min_InputPressure", "Max_InputPressure" } },
                { typeof(Pump), new[] { "OutputPressure", "Max_Debit", "Min_InputPressure", "Max_InputPressure" } },
            };
            foreach (var b in boxes)
                foreach (var lang in new[] { "en", "ru" })
                {
                    var presets = DB.GetDictionary(b.Key.Name + "_" + lang + ".tsv");
                    Assert.NotEmpty(presets);
                    // The keys are compared as a sequence, so each preset row must hold exactly
                    // the listed box names in that order. Each name must also match a property
                    // named with an "_unk" suffix on that type.
                    Assert.All(presets.Values, p => { Assert.Equal(b.Value, p.Keys); Assert.All(p.Keys, k => Assert.NotNull(b.Key.GetProperty(k + "_unk"))); });
                }
            Assert.Equal(0.0002, DB.GetDictionary("Pipe_en.tsv")["Steel, water"]["Roughness"]);
            Assert.Equal(1700, DB.GetDictionary("Consumer_ru.tsv")["Газовая плита"]["Min_InputPressure"]);
            // The values are compared in order, so the column order of the scheme file matters.
            Assert.Equal(new[] { 0.73, 0.0000143 }, DB.GetDictionary("Scheme_en.tsv")["Natural gas"].Values);
        }

        [Fact]
        public void PresetCellsAcceptCommasAndMayBeEmpty_MissingFileHasNone()
        {
            var dir = Path.Combine(Path.GetDirectoryName(typeof(DB).Assembly.Location), "DB");
            // The Density cell is empty and Viscosity uses a comma.
            File.WriteAllText(Path.Combine(dir, "Test_xx.tsv"), "Name\tDensity\tViscosity\nOil\t\t0,0001\n");
            // The expected dictionary shows that an empty cell is dropped and a comma is read as
            // the decimal mark.
            Assert.Equal(new Dictionary<string, double> { { "Viscosity", 0.0001 } }, DB.GetDictionary("Test_xx.tsv")["Oil"]);
            // A file that does not exist yields an empty dictionary rather than an error.
            Assert.Empty(DB.GetDictionary("Nothing_xx.tsv"));
        }

        [Fact]
        public void LicenceServerSilenceIsARefusal()
        {
            // A post that gets no answer returns null, and both registration and the check then
            // report false.
            Assert.Null(Http.Post("http://pipe-tools.example/api/checkReg/", "action=check_reg"));
            Assert.False(Reg.Register("ABCD-1234"));
            Assert.False(Reg.IsRegistered());
        }
    }
}
