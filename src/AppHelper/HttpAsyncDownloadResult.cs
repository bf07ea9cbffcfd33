/*
 * Carries the outcome of an HTTP download as an HRESULT, a message and, when one was caught, the
 * exception.
 */
using Brirelor.Common.Abstractions;
using Brirelor.UI.ViewModels;
using RestSharp;
using Shared.Interops;
using System;
using Brirelor.BackEnd;

namespace Brirelor.AppHelper
{
    public class HttpAsyncDownloadResult
    {
        public HRESULT HResult = HRESULT.S_FALSE;
        public string Message = "Not Initialized message";
        public Exception Exception;

        public HttpAsyncDownloadResult(Exception ex)
        {
            // Takes the code and text from the exception.
            HResult = (HRESULT)ex.HResult;
            Message = ex.Message;
            Exception = ex;
        }

        public HttpAsyncDownloadResult(HRESULT hr, string msg = null)
        {
            HResult = hr;

            if (msg != null)
            {
                // The given text is used as a key into the translation source; without it the
                // default message stays.
                Message = TranslationSourceViewModel.Instance[msg];
            }
        }
    }
}
