// Stand-in for the Salesforce client (DeveloperForce.Force: Salesforce.Common, Salesforce.Force; not served
// here): the types and calls SFHelper makes. The org service behind them is not here yet: every call
// fails with NotSupportedException, none answers.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Salesforce.Common.Models.Json;

namespace Salesforce.Common
{
    public class ForceAuthException : Exception
    {
        public ForceAuthException(string error, string description) : base(description)
        {
            Error = error;
        }

        public string Error { get; }
    }

    public class AuthenticationClient
    {
        public AuthenticationClient(string apiVersion)
        {
            ApiVersion = apiVersion;
        }

        public string InstanceUrl { get; private set; }
        public string AccessToken { get; private set; }
        public string ApiVersion { get; }

        public Task UsernamePasswordAsync(string clientId, string clientSecret, string username, string password, string tokenRequestEndpointUrl)
        {
            throw new NotSupportedException("Salesforce stand-in: no org service");
        }
    }
}

namespace Salesforce.Common.Models.Json
{
    public class QueryResult<T>
    {
        public string nextRecordsUrl { get; set; }
        public int totalSize { get; set; }
        public bool done { get; set; }
        public List<T> records { get; set; }
    }

    public class SuccessResponse
    {
        public string Id { get; set; }
        public bool Success { get; set; }
    }
}

namespace Salesforce.Force
{
    public class ForceClient
    {
        public ForceClient(string instanceUrl, string accessToken, string apiVersion)
        {
        }

        public Task<QueryResult<T>> QueryAllAsync<T>(string query) => throw new NotSupportedException("Salesforce stand-in: no org service");
        public Task<QueryResult<T>> QueryContinuationAsync<T>(string nextRecordsUrl) => throw new NotSupportedException("Salesforce stand-in: no org service");
        public Task<SuccessResponse> CreateAsync(string objectName, object record) => throw new NotSupportedException("Salesforce stand-in: no org service");
        public Task<SuccessResponse> UpdateAsync(string objectName, string recordId, object record) => throw new NotSupportedException("Salesforce stand-in: no org service");
        public Task<T> DescribeAsync<T>(string objectName) => throw new NotSupportedException("Salesforce stand-in: no org service");
    }
}
