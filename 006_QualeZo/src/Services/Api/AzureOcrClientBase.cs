/*
 * Base for the OCR clients: each one implements PerformOCRRequest, and HandleFinishedRequest folds
 * one completed request task into shared results and an error string.
 */
using QualeZo.Models.OCR;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QualeZo.Services.Api
{
    public abstract class AzureOcrClientBase
    {
        public abstract Task<OCRRequestResult> PerformOCRRequest(byte[] rawDocument);

        /// <summary>
        /// Expects a Task&lt;OCRRequestResult&gt;, since any other task type fails the cast. It
        /// removes the task from the running list first, then stores successful raw results at the
        /// slot given by RequestNum, which must lie within the array. The error string is only
        /// overwritten here, never cleared, so after several calls it holds the latest error.
        /// </summary>
        public void HandleFinishedRequest(Task request, JToken[] rawResultsByRequest, List<Task> runningRequests, ref string err)
        {
            runningRequests.Remove(request);

            Task<OCRRequestResult> typedRequest = (Task<OCRRequestResult>)request;
            if (typedRequest.Status == TaskStatus.Faulted)
            {
                // Out-of-memory inside the aggregate is rethrown instead of being recorded as an
                // error.
                foreach (var innerException in typedRequest.Exception.InnerExceptions)
                {
                    if (innerException is OutOfMemoryException)
                    {
                        throw innerException;
                    }
                }

                // Reading Result on a faulted task throws AggregateException, so the error
                // string is taken from the task's exception instead.
                err = typedRequest.Exception.GetBaseException().Message;
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(typedRequest.Result.Error))
                {
                    err = typedRequest.Result.Error;
                }
                else
                {
                    var requestResult = typedRequest.Result;
                    rawResultsByRequest[requestResult.RequestNum] = requestResult.RawResults;
                }
            }
        }
    }
}
