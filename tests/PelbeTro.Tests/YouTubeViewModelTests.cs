/*
 * Checks TwitterViewModel rules: setting URL fills Message, connecting needs both login and
 * password, and CharactersAvailable counts down from 140.
 */
using PelbeTro.Video.AddIn.Export.YouTube.ViewModels;
using Xunit;

namespace PelbeTro.Tests
{
    public class YouTubeViewModelTests
    {
        [Fact]
        public void TweetNeedsCredentialsAndAtMost140Characters()
        {
            var twitter = new TwitterViewModel(null);
            twitter.URL = "http://example.org/video";
            Assert.Equal("http://example.org/video", twitter.Message);
            Assert.False(twitter.CanConnect);

            twitter.Login = "user";
            twitter.Password = "secret";
            Assert.True(twitter.CanConnect);

            twitter.Message = new string('x', 140);
            Assert.Equal(0, twitter.CharactersAvailable);
            Assert.True(twitter.CanConnect);

            // One character over the limit gives -1 available and turns CanConnect off even with
            // credentials set.
            twitter.Message = new string('x', 141);
            Assert.Equal(-1, twitter.CharactersAvailable);
            Assert.False(twitter.CanConnect);
        }
    }
}
