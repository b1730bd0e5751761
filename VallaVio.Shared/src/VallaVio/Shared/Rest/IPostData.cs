/*
 * Internal contract for objects that apply their data to a caller-supplied HttpWebRequest.
 */
using System.Net;

namespace VallaVio.Shared.Rest {
  interface IPostData {
    void BuildRequest(HttpWebRequest request);
  }
}
