using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using RestSharp;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Plugin.Communication.Interfaces;

namespace Torritix.Client.Framework.Plugin.Communication.Rest
{
    /// <summary>
    /// Base of the plug-in's REST providers: one RestSharp client, pointed at BaseUri.
    /// </summary>
    public abstract class RestServiceProvider
    {
        protected RestServiceProvider(IAgent agent, ILog log)
        {
            Logger = log;
            RestClient = new RestClient();
        }

        protected ILog Logger { get; }

        protected IRestClient RestClient { get; }

        protected Uri BaseUri
        {
            get { return RestClient.BaseUrl; }
            set { RestClient.BaseUrl = value; }
        }

        /// <summary>
        /// The last answer; its StatusCode is 0 when nothing answered.
        /// </summary>
        protected IRestResponse ResponseError { get; private set; }

        /// <summary>
        /// Posts body as JSON and reads the response from a 200 answer, or the error data from the
        /// JSON body of any other answer.
        /// </summary>
        protected ExecuteResult<TResponse, Dictionary<string, object>> ExecutePostWithDefaultErrorData<TResponse, TRequest>(
            IRestRequest request, TRequest body, string authHeader, bool sendAuthorizationHeader)
        {
            request.AddParameter("application/json", JsonConvert.SerializeObject(body), ParameterType.RequestBody);
            if (sendAuthorizationHeader)
            {
                request.AddHeader("Authorization", authHeader);
            }

            ResponseError = RestClient.Execute(request);
            var result = new ExecuteResult<TResponse, Dictionary<string, object>>();
            if (ResponseError.StatusCode == HttpStatusCode.OK)
            {
                result.Response = JsonConvert.DeserializeObject<TResponse>(ResponseError.Content);
            }
            else if (!string.IsNullOrEmpty(ResponseError.Content))
            {
                result.ErrorData = JsonConvert.DeserializeObject<Dictionary<string, object>>(ResponseError.Content);
            }

            return result;
        }
    }
}
