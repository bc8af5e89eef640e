/*
 * Collects the metadata and share choices that the export view binds to, and holds the WMV
 * renderer that does the encoding. The constructor gives that renderer the first web encoding
 * profile it finds. After encoding, PostProd gets the output path and runs the selected shares in
 * a fixed order: Facebook upload first, then one YouTube upload, then a Twitter post. The Twitter
 * post needs the video and thumbnail URLs from the YouTube upload, so selecting Twitter also
 * triggers the YouTube upload even when the YouTube box is not checked.
 */
using System;
using System.Windows.Input;
using PelbeTro.Video.Core;
using PelbeTro.Video.Project;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using PelbeTro.Video.AddIn.Export.YouTube.Views;
using Google.GData.YouTube;
using Google.GData.Extensions.MediaRss;
using System.IO;
using System.Windows;
using System.Collections.Generic;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Video.AddIn.Export.YouTube.ViewModels
{
    public class ShellViewModel : BaseViewModel
    {
        /// <summary>
        /// Passed as the developer key to every YouTubeService that PostProd creates.
        /// </summary>
        private const string YT_DEVKEY = "YOUR_YOUTUBE_DEVELOPER_KEY";
        /// <summary>
        /// Used as the application key for the Facebook desktop sessions in both DoShareOnFacebook
        /// overloads.
        /// </summary>
        private const string FB_APPKEY = "YOUR_FACEBOOK_APP_KEY";

        /// <summary>
        /// Created with the view model; its Profile is assigned in the constructor, not here.
        /// </summary>
        private WmvFileRenderer _renderer = new WmvFileRenderer();
        public WmvFileRenderer Renderer
        {
            get
            {
                return _renderer;
            }
        }

        #region databind variables

        private string _title = "";

        /// <summary>
        /// This setter and every other bound setter in the region raise the change notification on
        /// every assignment, even when the value is the same.
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                this.RaisePropertyChanged(s => s.Title);
            }
        }

        private string _desc = "";
        public string Desc
        {
            get
            {
                return _desc;
            }
            set
            {
                _desc = value;
                this.RaisePropertyChanged(s => s.Desc);
            }
        }
        private string _keywords = "";
        public string Keywords
        {
            get
            {
                return _keywords;
            }
            set
            {
                _keywords = value;
                this.RaisePropertyChanged(s => s.Keywords);
            }
        }

        private int _categoryIndex = 0;
        /// <summary>
        /// Indexes the fifteen-entry category array in PostProd, so it must be between 0 and 14;
        /// for example, 2 selects "Music".
        /// </summary>
        public int CategoryIndex
        {
            get
            {
                return _categoryIndex;
            }
            set
            {
                _categoryIndex = value;
                this.RaisePropertyChanged(s => s.CategoryIndex);
            }
        }
       
        private bool _shareOnYoutube = false;
        public bool ShareOnYoutube
        {
            get
            {
                return _shareOnYoutube;
            }
            set
            {
                _shareOnYoutube = value;
                this.RaisePropertyChanged(s => s.ShareOnYoutube);
            }
        }
        private bool _shareOnFacebook = false;
        public bool ShareOnFacebook
        {
            get
            {
                return _shareOnFacebook;
            }
            set
            {
                _shareOnFacebook = value;
                this.RaisePropertyChanged(s => s.ShareOnFacebook);
            }
        }
        private bool _shareOnTwitter = false;
        public bool ShareOnTwitter
        {
            get
            {
                return _shareOnTwitter;
            }
            set
            {
                _shareOnTwitter = value;
                this.RaisePropertyChanged(s => s.ShareOnTwitter);
            }
        }
        #endregion databind variables

        #region commands

        public ICommand PublishOnFacebookCommand
        {
            get;
            private set;
        }

        #endregion commands

        public ShellViewModel(IEventAggregator messageBus)
            : base(messageBus)
        {
            this.PublishOnFacebookCommand = new DelegateCommand<object>(this.PublishOnFacebook);

            // The static folder must be set before LoadProfile runs so that profiles load from the
            // content path.
            WmvEncodingProfile.ProfilesFolder = WmvProfileContentObject.ProfilesFolderPath;
            // The loop breaks after the first item, so only the first web profile is loaded and
            // used; with no web profiles, Renderer.Profile is not set here.
            foreach (WmvProfileContentObject wpco in Content.AvailableContent.WebProfiles)
            {
                (wpco.Content as WmvEncodingProfile).LoadProfile();
                Renderer.Profile = (wpco.Content as WmvEncodingProfile);
                break;
            }
        }

        /// <summary>
        /// Called with the path of the file that has already been encoded; the YouTube and Facebook
        /// uploads both read that file from disk.
        /// </summary>
        internal void PostProd(string encodedFilePath)
        {
            // The Facebook share runs on its own before the YouTube step, and its result does not
            // affect the later steps.
            if (ShareOnFacebook)
            {
                DoShareOnFacebook(encodedFilePath);
            }
            // Twitter alone still enters this block, because the tweet needs the URLs that only
            // the YouTube upload produces.
            if (ShareOnYoutube || ShareOnTwitter)
            {
                string videoUrl = null;
                string thumbUrl = null;
                bool retry = false;
                // The loop repeats the login dialog until the YouTube upload succeeds; cancelling
                // the dialog leaves the method, so the Twitter step never runs.
                while (retry == false)
                {
                    LoginView loginView = new LoginView();
                    loginView.Owner = Application.Current.MainWindow;
                    if (ShareOnTwitter)
                    {
                        // When Twitter is selected, the login dialog shows a localized message
                        // that explains why a YouTube login is needed.
                        loginView.message.Text = StringTableHelper.GetString(typeof(ShellViewModel), "shareOnTwitter");
                    }
                    // ShowDialog returns a nullable bool, and GetValueOrDefault turns a null
                    // result into false, so a closed dialog counts as a cancel.
                    if (loginView.ShowDialog().GetValueOrDefault())
                    {
                        YouTubeService tube =
                            new YouTubeService("PelbeTro.Video.Youtube", "",
                            YT_DEVKEY);
                        // The account name and password come from the dialog's LoginViewModel and
                        // are entered fresh on each pass of the loop.
                        tube.setUserCredentials((loginView.DataContext as LoginViewModel).Login, (loginView.DataContext as LoginViewModel).Password);
                        YouTubeEntry entry = new YouTubeEntry();
                        entry.Media = new MediaGroup();
                        entry.Media.Title = new MediaTitle(Title);
                        string[] YouTubeCategories = { 
                            "Film",
                            "Autos",
                            "Music",
                            "Animals",
                            "Sports",
                            "Travel",
                            "Games", 
                            "Comedy",
                            "People", 
                            "News",
                            "Entertainment",
                            "Education",
                            "Howto", 
                            "Nonprofit",
                            "Tech"
                        };
                        // A CategoryIndex outside 0..14 throws here, before the try block, so the
                        // exception leaves PostProd instead of reaching the retry message box.
                        entry.Media.Categories.Add(
                            new MediaCategory(
                                YouTubeCategories[CategoryIndex],
                                "http://gdata.youtube.com/schemas/2007/categories.cat"));
                        entry.Media.Description = new MediaDescription(Desc);
                        entry.Media.Keywords = new MediaKeywords(Keywords);
                        entry.Private = false;
                        // The WMV content type matches the output of the WmvFileRenderer.
                        entry.MediaSource = new Google.GData.Client.MediaFileSource(encodedFilePath, "video/x-ms-wmv");
                        try
                        {
                            YouTubeEntry newEntry = tube.Upload(entry);
                            // Setting retry right after the upload succeeds ends the loop, even if
                            // the URL lookup below fails, so the video is never uploaded twice.
                            retry = true;
                            try
                            {
                                videoUrl = newEntry.Media.Content.Url;
                                retry = true;
                                // The entry is read back through its edit URI to get thumbnails;
                                // if that fails or the thumbnail list is empty, thumbUrl stays
                                // null and the message box shows the error.
                                YouTubeEntry reEntry = (YouTubeEntry)tube.Get(newEntry.EditUri.Content);
                                thumbUrl = reEntry.Media.Thumbnails[0].Url;
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                        }
                        catch (Exception ex4Retry)
                        {
                            // A failed upload or login shows its message, and because retry is
                            // still false the loop shows the login dialog again.
                            MessageBox.Show(ex4Retry.Message);
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                // Both URLs must be present; for example, a successful upload whose thumbnail
                // lookup threw leaves thumbUrl null, and the tweet is skipped.
                if (videoUrl != null && thumbUrl != null && ShareOnTwitter)
                {
                    DoShareOnTwitter(videoUrl, thumbUrl);
                }
            }
        }

        private void PublishOnFacebook(object obj)
        {
        }

        /// <summary>
        /// Opens a Facebook desktop session that asks for offline access and stream publishing,
        /// uploads the encoded file with Title and Desc, and then logs out.
        /// </summary>
        private void DoShareOnFacebook(string encodedFilePath)
        {
            string m_apiKey = FB_APPKEY;
            bool requireSession = true;
            List<Facebook.Schema.Enums.ExtendedPermissions> extPerm = new List<Facebook.Schema.Enums.ExtendedPermissions>();
            extPerm.Add(Facebook.Schema.Enums.ExtendedPermissions.offline_access);
            extPerm.Add(Facebook.Schema.Enums.ExtendedPermissions.publish_stream);
            Facebook.Session.FacebookSession m_session = new Facebook.Session.DesktopSession(m_apiKey, null, null, requireSession,
                                                                 extPerm);


            // Any exception from login, upload or logout is caught and dropped, so PostProd always
            // goes on to the YouTube step.
            try
            {
                m_session.Login();
                Facebook.Rest.Api m_facebookApp = new Facebook.Rest.Api(m_session);
                m_facebookApp.Video.Upload(Title, Desc, new FileInfo(encodedFilePath));
                m_session.Logout();
            }
            catch
            {
            }

        }

        /// <summary>
        /// Instead of uploading a file, this overload posts a stream item whose attachment links to
        /// an existing video URL and thumbnail; it asks only for offline access.
        /// </summary>
        private void DoShareOnFacebook(string videoUrl, string thumbUrl)
        {
            string m_apiKey = FB_APPKEY;
            bool requireSession = true;
            List<Facebook.Schema.Enums.ExtendedPermissions> extPerm = new List<Facebook.Schema.Enums.ExtendedPermissions>();
            extPerm.Add(Facebook.Schema.Enums.ExtendedPermissions.offline_access);
            Facebook.Session.FacebookSession m_session = new Facebook.Session.DesktopSession(m_apiKey, null, null, requireSession,
                                                                 extPerm);


            try
            {
                m_session.Login();
                Facebook.Rest.Api m_facebookApp = new Facebook.Rest.Api(m_session);
                // The post text and the attachment name both use Title, and the attachment
                // description uses Desc.
                m_facebookApp.Stream.Publish(Title, new Facebook.Rest.attachment()
                {
                    name = Title,
                    href = videoUrl,
                    caption = "",
                    description = Desc,
                    properties = null,
                    media = new List<Facebook.Rest.attachment_media>() 
                        { 
                            new Facebook.Rest.attachment_media_video() 
                            { 
                                video_src = videoUrl, 
                                preview_img = thumbUrl 
                            } 
                        }
                }, null, null, 0);

                m_session.Logout();
            }
            catch
            {
            }

        }

        /// <summary>
        /// Shows the Twitter dialog with the video URL filled in, and posts the message only if the
        /// user confirms the dialog.
        /// </summary>
        private void DoShareOnTwitter(string videoUrl,string thumbUrl)
        {
            TwitterView twitterView = new TwitterView();
            twitterView.Owner = Application.Current.MainWindow;
            (twitterView.DataContext as TwitterViewModel).URL = videoUrl;
            if (twitterView.ShowDialog().GetValueOrDefault())
            {
                // The Twitter client is built from the account name and password entered in the
                // dialog, and the status text is the dialog's Message, not a value built here.
                Twitterizer.Framework.Twitter tw =
                new Twitterizer.Framework.Twitter((twitterView.DataContext as TwitterViewModel).Login, (twitterView.DataContext as TwitterViewModel).Password);

                tw.Status.Update((twitterView.DataContext as TwitterViewModel).Message);
            }
        }
    }
}
