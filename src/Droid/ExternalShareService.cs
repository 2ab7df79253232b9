using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Rentatia.Droid
{
    /// <summary>
    /// Shares an image from the app's assets through the system's share sheet.
    /// </summary>
    public class ExternalShareService : IExternalShareService
    {
        private readonly Activity activity;

        public ExternalShareService(Activity activity)
        {
            this.activity = activity;
        }

        public Task Show(string path)
        {
            var intent = new Intent(Intent.ActionSend);
            intent.SetType("image/png");
            intent.PutExtra(Intent.ExtraStream, Android.Net.Uri.Parse("file:///android_asset/" + path.Replace("assets/", "")));
            activity.StartActivity(Intent.CreateChooser(intent, "Compartir"));
            // This returns as soon as the chooser is started, not when sharing ends.
            return Task.CompletedTask;
        }
    }
}
