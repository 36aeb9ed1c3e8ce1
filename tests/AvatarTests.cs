using MetaversePack.Runtime;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class AvatarTests : AppTest
    {
        static string AvatarUrl => PlayerPrefs.GetString("AvatarUrl", null);

        [Fact]
        public void ValidShortCodeBecomesTheAvatarUrl()
        {
            Do("click EditAvatar", "type AvatarCode ABC123", "click Confirm");
            Assert.True(Until(() => SceneManager.GetActiveScene().name == "MainMenu"));
            Assert.Equal("ABC123", AvatarUrl);
            Assert.Equal("ABC123", PhotonNetwork.LocalPlayer.CustomProperties["AvatarURL"]);

            Do("click EditAvatar", "click UseDefault");
            Assert.Equal(AvatarLoaderUtility.defaultAvatarUrl, AvatarUrl);
        }

        [Fact]
        public void UnknownOrShortCodeShowsTheError()
        {
            Do("click EditAvatar", "type AvatarCode ZZZ999", "click Confirm");
            Assert.True(Until(() => Text("ErrorArea/ErrorText") == "Inserire uno shortcode valido (lo shortcode inserito non corrisponde a nessun avatar)"));
            Assert.Null(AvatarUrl);

            Do("type AvatarCode ABCDE", "click Confirm");
            Assert.Equal("Inserire uno shortcode valido (lo shortcode è composto da 6 caratteri alfanumerici)", Text("ErrorArea/ErrorText"));
            Assert.Null(AvatarUrl);
        }
    }
}
