using Example;
using Xunit;

namespace Tests
{
    public class LoginTests : AppTest
    {
        [Fact]
        public void ContinueRejectsMissingEmailAndWatcherNickname()
        {
            Assert.True(Until(() => Text("ErrorPopup/ErrorText") == Host.Web.StartNotice));
            Do("click Continue");
            Assert.Equal("Inserisci una email valida prima di proseguire", Text("ErrorPopup/ErrorText"));

            Do("type Email mario.rossi@scuola.it", "type Nickname watcher", "click Continue");
            Assert.Equal("Il nickname \"Watcher\" non è utilizzabile", Text("ErrorPopup/ErrorText"));
        }
    }
}
