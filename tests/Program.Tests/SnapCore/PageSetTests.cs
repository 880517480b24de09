/*
 * Checks that a button added to a new page set's home page survives reopening. The page set is
 * made in a randomly named .sps file under the shared fixture's temp root. The add operation is
 * executed and persisted, and a second PageSet on the same path must then show it.
 */
using System.IO;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Xunit;

namespace Program.Tests.SnapCore
{
    [Collection(SnapCoreCollection.Name)]
    public class PageSetTests
    {
        private readonly SnapCoreFixture _fixture;

        public PageSetTests(SnapCoreFixture fixture) => _fixture = fixture;

        [Fact]
        public void ButtonAddedToTheHomePageIsThereWhenThePageSetIsOpenedAgain()
        {
            var path = Path.Combine(_fixture.Root, Path.GetRandomFileName() + ".sps");
            var pageSet = new PageSet(path);
            var home = pageSet.DefaultHomePage;
            var button = home.FactoryButton();
            button.Label = "hello";
            var addButton = home.PageLayouts.First().FactoryAddElementOperation(button, new GridPosition(1, 0));
            addButton.ExecuteAndInvert();
            addButton.Persist();

            // Single() fails on zero or several buttons, so the reopened home page must hold just
            // the added one.
            var reopened = new PageSet(path);
            Assert.Equal(pageSet.UniqueId, reopened.UniqueId);
            Assert.Equal("hello", reopened.DefaultHomePage.Buttons.Single().Label);
        }
    }
}
