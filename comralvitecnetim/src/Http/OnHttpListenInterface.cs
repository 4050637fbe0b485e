/*
 * Callbacks through which IMHttpClient reports a text body, a binary result bundle or an exception
 * for a request.
 */
using System;

namespace com.ralvitec.net.im.Http
{
    public interface OnHttpListenInterface
    {
        void onHttpTextResponse(int httpIndex, string httpResponse);

        void OnHttpBinaryResponse(IMHttpBindData binddata);

        void OnHttpErrorReponse(int httpIndex, Exception ex);

    }
}
