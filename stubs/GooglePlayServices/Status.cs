// Stand-in for the Google Play services Java binding: the Status type that src/'s Api.Result returns.
namespace Com.Google.Android.Gms.Common.Api
{
    public class Status { }
}
