using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;

using MDSS_Project.Models.Messages;
using Newtonsoft.Json.Linq;
using System.Net.Http;

namespace MDSS_Project
{
    public interface IAuthenticationService
    {
        bool IsMeridianUser();
        Task<bool> PerformLogin(string username, string password);
        void Login();
        bool PerformLogout();
        Task<bool> LoadCookie();
        string GetMDSSGroup();
        Task<bool> SendPasswordEmail(string username);
        Task<bool> PerformPasswordReset(string code, string password);
        string GetUserId();
        string GetWXAPIPrefix();
        JToken GetCookieWebmdssAuthMeridian(string key = null);
    }
}
