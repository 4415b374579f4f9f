/*
 * Checks that CustomSettings fills its product settings and texts from the embedded XML in one
 * LoadValues call, and that ImgContainer returns its three embedded images.
 */
using PAM.Customization;
using Xunit;

namespace Program.Tests.PAMCustomization
{
    public class CustomizationTests
    {
        [Fact]
        public void LoadValues_ReadsSettingsAndTextsFromTheEmbeddedXml()
        {
            var settings = new CustomSettings();
            // LoadValues must run before any property is read; a freshly built CustomSettings has
            // not been filled.
            settings.LoadValues();

            Assert.Equal(BaseProduct.PAM4Exchange, settings.BaseProductType);
            Assert.True(settings.SPPSupport);
            Assert.False(string.IsNullOrEmpty(settings.ProductName));
            Assert.True(settings.IsSearch);
            Assert.True(settings.AboutShowVersion);
            Assert.Equal(40, settings.AboutVersionY);
            // The last text read: loading ran through every stage.
            Assert.False(string.IsNullOrEmpty(settings.NotificationBody2));
        }

        [Fact]
        public void ImgContainer_LoadsTheThreeEmbeddedImages()
        {
            // The nested using blocks dispose each image even when an assert fails part way.
            using (var about = ImgContainer.AboutImg)
            using (var logo = ImgContainer.LogoImg)
            using (var icon = ImgContainer.MainIcon)
            {
                Assert.NotNull(about);
                Assert.NotNull(logo);
                Assert.NotNull(icon);
            }
        }
    }
}
