/*
 * Task that posts a media topic with one app attachment through OKSdk. SetParameters must run
 * before Run. Run issues the post, waits one frame and fires Finished with true without checking
 * the post's result.
 */
namespace NorleTia.SocialManager.Odnoklassniki {
    using System;
    using System.Collections;
    using SocialOk;

    public class OdnoklassnikiPostTask : Task {

        private OKSdk.MediaItem[] _parameters;
        public event Action<bool> Finished;

        public void SetParameters(string text, string link, string picture) {
            _parameters = new OKSdk.MediaItem[] {
                new OKSdk.MediaApp(text, link, picture, "Aquapolis! (mark)"),
            };
        }

        public override IEnumerator Run() {
            OKSdk.PostMediatopic(_parameters, null, null);            
            yield return null;
            Finished.Fire(true);
        }
    }
}
