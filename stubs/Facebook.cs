// Stand-in for the Facebook SDK's sign-in: never signed in.
namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsLoggedIn => false;
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken;
        public string UserId;
    }
}
