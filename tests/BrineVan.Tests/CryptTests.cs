using System.Text;
using Kassa;
using Xunit;

namespace BrineVan.Tests
{
    public class CryptTests
    {
        [Fact]
        public void Base64urlOhnePaddingWirdGelesen()
        {
            // "abcd" is "YWJjZA==" in base64: the receipt log carries it without padding.
            Assert.Equal("abcd", Encoding.ASCII.GetString(Crypt.base64urldecode("YWJjZA")));
            // '-' and '_' stand for '+' and '/': 0xFB 0xFF is "-_8" in base64url.
            Assert.Equal(new byte[] { 0xFB, 0xFF }, Crypt.base64urldecode("-_8"));
        }
    }
}
