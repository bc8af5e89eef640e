/*
 * Checks that EnumHelper lists an enum's values once each, either starting from a chosen value or
 * sorted by their text in the current culture.
 */
using System.Linq;
using Neodynamic.WPF;
using PelbeTro.Plugin.Barcode;
using Xunit;

namespace PelbeTro.Tests
{
    public class BarcodeTests
    {
        [Fact]
        public void EnumListsShowEachValueOnceInTheAskedOrder()
        {
            // None and NoBearerBars are one value: the combo box lists it once.
            Assert.Equal(new[] { 0, 1, 2 }, EnumHelper<BearerBarStyle>.GetAll().Select(v => (int)v).OrderBy(v => v));
            // With false the names are not sorted, and the asked value, DefaultSet, leads.
            Assert.Equal(new[] { "DefaultSet", "A", "B", "C" }, EnumHelper<Code128>.GetAll(Code128.DefaultSet, false).Select(v => v.ToString()));
            var sorted = EnumHelper<Code128>.GetAll(Code128.C, true).Select(v => v.ToString()).ToList();
            // With true the names must already be in current-culture order, so sorting them again
            // changes nothing.
            Assert.Equal(sorted.OrderBy(s => s, System.StringComparer.CurrentCulture), sorted);
        }
    }
}
