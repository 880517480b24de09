using System.Threading.Tasks;
using Briteza.SenseModel;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Xunit;

namespace Program.Tests.SnapCore
{
    /// <summary>
    /// The program's start on the data the build installs beside it (no test-made files): a symbol
    /// search from the symbol picker runs through the English model, the sense model and the symbol
    /// databases.
    /// </summary>
    [Collection(SnapCoreCollection.Name)]
    public class InstalledDataTests
    {
        private readonly SnapCoreFixture _fixture;

        public InstalledDataTests(SnapCoreFixture fixture) => _fixture = fixture;

        [Fact]
        public async Task ASymbolSearchRunsOnTheInstalledModelsAndDatabases()
        {
            var user = _fixture.NewCurrentUser();
            SymbolSearchResult result = null;
            // As the symbol picker (SymbolPickerViewModel) makes it.
            var search = new SymbolSearchHelper("test", user, user.PageSet, user.PageSet.LanguageModel,
                CoreIoc.Provider.Resolve<ISymbolService>(), CoreIoc.Provider.Resolve<SenseModel>(),
                CoreIoc.Provider.Resolve<QuadaDorApi>(), _ => { }, r => result = r);

            search.PerformSearch("dog", SymbolSearchMode.SymbolLibrary);
            await search.SearchTask;

            Assert.Null(result.Exception);
        }
    }
}
