/*
 * Displays a song package's metadata and cover image, opened and closed through an Animator with
 * an isHiding flag like the other popups. SetSongPackage fills every text field, substituting N/A
 * for a null package or an empty value. It resets to the default cover before loading any embedded
 * cover bytes through SetTexture. SetTexture can also be called on its own; it takes over the
 * texture it receives and destroys the previous one when replaced.
 */
using UnityEngine;
using UnityEngine.UI;
using Component_MnkPlayer;

namespace Component_DorderiaPlayer {
    public class SongInfoPopup : MonoBehaviour {
        [SerializeField]
        private RawImage AlbumCover;

        [SerializeField]
        private Image DefaultCover;

        private bool isHiding;

        [SerializeField]
        private Text Lyricist;

        [SerializeField]
        private Text Movie;

        [SerializeField]
        private Text MusicDirector;

        [SerializeField]
        private Text Singer;

        [SerializeField]
        private Text SongName;

        [SerializeField]
        private Text TabCreator;

        [SerializeField]
        private Text Year;

        public bool Escape() {
            Hide();
            return true;
        }

        public void Hide() {
            if (!isHiding) {
                isHiding = true;
                Sounds.WindowClose();
                GetComponent<Animator>().CrossFade("Close", 0.1f);
            }
        }

        public void OnAnimationClosed() {
            if (isHiding) {
                gameObject.SetActive(false);
                isHiding = false;

                PlaybackEvents.Trigger(PlaybackEvents.Events.SongInfoPopup, false);
            }
        }

        public void OnAnimationOpened() {
        }

        public void SetSongPackage(Calrero.Data.SongPackage package) {
            // Each field is null for a null package, so the N/A fallbacks below cover both a
            // missing package and missing metadata.
            string songName   = package != null ? package.MetaData.SongName      : null;
            string lyricist   = package != null ? package.MetaData.Lyricist      : null;
            string singer     = package != null ? package.MetaData.Artist        : null;
            string movie      = package != null ? package.MetaData.MovieName     : null;
            string director   = package != null ? package.MetaData.MusicDirector : null;
            string year       = package != null ? package.MetaData.Year          : null;
            // ProducerName fills the TabCreator label, and Artist fills Singer.
            string tabCreator = package != null ? package.MetaData.ProducerName  : null;

            SongName.text    = !string.IsNullOrEmpty(songName)   ? songName   : "N/A";
            Lyricist.text    = !string.IsNullOrEmpty(lyricist)   ? lyricist   : "N/A";
            Singer.text      = !string.IsNullOrEmpty(singer)     ? singer     : "N/A";
            MusicDirector.text = !string.IsNullOrEmpty(director) ? director   : "N/A";
            Movie.text       = !string.IsNullOrEmpty(movie)      ? movie      : "N/A";
            Year.text        = !string.IsNullOrEmpty(year)       ? year       : "N/A";
            TabCreator.text  = !string.IsNullOrEmpty(tabCreator) ? tabCreator : "N/A";

            // The default cover is shown first, so a package without cover bytes does not display
            // the previous image. The old texture stays assigned, hidden, until the next
            // SetTexture destroys it.
            DefaultCover.gameObject.SetActive(true);
            AlbumCover.gameObject.SetActive(false);

            if (package != null && package.CoverBytes != null) {
                // The 2×2 size is only a starting size; LoadImage resizes the texture to the
                // decoded image's dimensions.
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(package.CoverBytes);
                SetTexture(texture);
            }
        }

        public void SetTexture(Texture2D texture) {
            if (AlbumCover.texture != null) {
                // The reference is cleared before Destroy, so the RawImage never points at a
                // destroyed texture.
                Texture oldTexture = AlbumCover.texture;
                AlbumCover.texture = null;
                Destroy(oldTexture);
            }

            AlbumCover.texture = texture;
            DefaultCover.gameObject.SetActive(false);
            AlbumCover.gameObject.SetActive(true);
        }

        public void Show() {
            // Show does not refresh the fields; they keep whatever SetSongPackage or SetTexture
            // last set.
            isHiding = false;
            Sounds.WindowOpen();
            gameObject.SetActive(true);
            GetComponent<Animator>().Play("Open");

            PlaybackEvents.Trigger(PlaybackEvents.Events.SongInfoPopup, true);
        }
    }
}
