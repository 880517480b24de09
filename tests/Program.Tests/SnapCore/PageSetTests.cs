using System.IO;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using SQLite.Net.Interop;
using SQLite.Net.Platform.Win32;
using Xunit;

namespace Program.Tests.SnapCore
{
    public class PageSetTests
    {
        [Fact]
        public void ButtonAddedToTheHomePageIsThereWhenThePageSetIsOpenedAgain()
        {
            CoreIoc.Initialize();
            CoreIoc.Provider.RegisterSingleton<IFileStore>(new FileStore());
            CoreIoc.Provider.RegisterSingleton<ISQLitePlatform>(new SQLitePlatformWin32());
            CoreIoc.Provider.RegisterSingleton<IAppPaths>(new TempAppPaths());
            CoreIoc.Provider.RegisterSingleton<IResourceService, ResourceService>();
            CoreIoc.SetTypeRegistrationCompleted();
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".sps");
            var pageSet = new PageSet(path);
            var home = pageSet.DefaultHomePage;
            var button = home.FactoryButton();
            button.Label = "hello";
            var addButton = home.PageLayouts.First().FactoryAddElementOperation(button, new GridPosition(1, 0));
            addButton.ExecuteAndInvert();
            addButton.Persist();

            var reopened = new PageSet(path);
            Assert.Equal(pageSet.UniqueId, reopened.UniqueId);
            Assert.Equal("hello", reopened.DefaultHomePage.Buttons.Single().Label);
        }

        private sealed class TempAppPaths : IAppPaths
        {
            public string ReadonlyAppDataDir => Path.GetTempPath();
            public string TempDir => Path.GetTempPath();
            public string UserDataDir => Path.GetTempPath();
            public string AppRootDir => Path.GetTempPath();
        }
    }
}
