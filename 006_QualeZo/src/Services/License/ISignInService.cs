/*
 * Declares asynchronous sign-in, token refresh and sign-out, where SignIn and Refresh both yield a
 * TokenRequestResult.
 */
using System.Threading.Tasks;
using QualeZo.Models;
using QualeZo.Services.License.Enums;
using Newtonsoft.Json.Linq;

namespace QualeZo.Services.License {
  public interface ISignInService {
    Task<TokenRequestResult> SignIn();
    Task<TokenRequestResult> Refresh();
    Task SignOut();
  }
}
