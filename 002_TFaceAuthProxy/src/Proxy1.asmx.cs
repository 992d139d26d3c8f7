/*
 * Exposes an ASMX web service whose operations each forward their arguments as a JSON POST body to
 * a REST endpoint, formed by appending an operation name to the RESTURL app setting, and return
 * the upstream response body as the string result. Every call builds its own RestClient and
 * request, so no connection state is shared between calls. The shared state is the static logger
 * and, for the three eKYC/OCR operations, the process-wide certificate validation callback they
 * reset first. Failures are handled two ways: the face and profile operations set an HTTP status
 * on the ASMX response and return that code as text, while the eKYC/OCR operations return an empty
 * string.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using System.Web.Services;
using System.Web.Services.Protocols;
using Newtonsoft.Json;
using RestSharp;
using Logger;
using System.Configuration;

namespace TFaceAuthProxy
{
    /// <summary>
    /// Summary description for Proxy
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.None)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class Proxy : System.Web.Services.WebService
    {
        /// <summary>
        /// Static, so one logger serves all requests; every log line starts with the
        /// caller-supplied identifier (agentId, lanId, userName or sessionId) so one caller's
        /// entries can be found together.
        /// </summary>
        static Logger.ClassBasedLogger log = Logger.ClassBasedLogger.GetInstance(typeof(Proxy));

        /// <summary>
        /// Check FaceMatch Percentage using base64 Pic Image And PP Pic Image
        /// </summary>
        /// <param name="snaptype">I</param>
        /// <param name="pptype">S</param>
        [WebMethod]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        [SoapDocumentMethod(ParameterStyle = SoapParameterStyle.Bare)]
        public string VerifyFaceImages(string snapdata, string snaptype, string pptype,
                                       string agentId, string originator, string ppdata,
                                       string isrealface)
        {
            // The try wraps the outbound call so that the HttpException thrown below for a null or
            // non-200 response is handled by this method's own catch.
            try
            {
                // Logs the type codes and identifiers but not the image payloads.
                log.Info(agentId + " VerifyFaceImages: snaptype=" + snaptype + ", pptype=" + pptype +
                         ", agentid=" + agentId + ", originator=" + originator);

                // The operation name is appended directly, so the setting must end with a path
                // separator; a missing key gives null, which concatenates as empty and leaves the
                // bare operation name as the client URL.
                var url = ConfigurationManager.AppSettings["RESTURL"];

                var client1 = new RestClient(url + "VerifyFaceImages");
                var request1 = new RestRequest(Method.POST);

                // With Newtonsoft's default settings the anonymous type's property names become
                // the JSON keys exactly as written, so renaming a property here changes what the
                // upstream receives; null arguments are written as JSON null.
                var requestBody = new
                {
                    snapdata = snapdata,
                    ppdata = ppdata,
                    snaptype = snaptype,
                    pptype = pptype,
                    agentId = agentId,
                    originator = originator,
                    isrealface = isrealface
                };

                request1.AddHeader("cache-control", "no-cache");
                request1.AddHeader("content-type", "application/json");
                string requestJson = JsonConvert.SerializeObject(requestBody);
                // In this RestSharp API a RequestBody parameter's name is used as the body's
                // content type, so "application/json" here is the media type, not a field name.
                request1.AddParameter("application/json", requestJson, ParameterType.RequestBody);

                // Synchronous, so the ASMX worker thread blocks until the upstream replies;
                // RestSharp reports transport failures through the response (status 0, empty
                // content) instead of throwing, so they reach the status check below.
                IRestResponse response1 = client1.Execute(request1);

                if (response1 == null)
                {
                    log.Info(agentId + " response is null");
                    // Caught by the HttpException handler below, which turns it into a 400
                    // response with body "400".
                    throw new HttpException(400, "Error Message");
                }

                // Only an exact 200 counts as success; for example a 201 or a 500 from the
                // upstream both become 400 here.
                if (response1.StatusCode == HttpStatusCode.OK)
                {
                    return response1.Content;
                }
                else
                {
                    // The upstream's own status and body are dropped; the caller sees only "400".
                    throw new HttpException(400, "Error Message");
                }
            }
            catch (HttpException httpEx)
            {
                log.Error(string.Format("{0} HttpException in VerifyFaceImages: {1}", agentId, httpEx));
                // GetHttpCode returns the code passed to the constructor, so both throws above
                // yield status 400 and a returned string of "400".
                Context.Response.StatusCode = httpEx.GetHttpCode();
                return Context.Response.StatusCode.ToString();
            }
            catch (Exception ex)
            {
                log.Error(string.Format("{0} Exception in VerifyFaceImages: {1}", agentId, ex));
                // Any other failure, such as a serialization error, is reported as 404 with "404"
                // as the returned text.
                Context.Response.StatusCode = 404;
                return Context.Response.StatusCode.ToString();
            }
        }

        /// <summary>
        /// Check FaceMatch Percentage using Encoded Snap Pic Image And PP Pic Image Url
        /// </summary>
        [WebMethod]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        [SoapDocumentMethod(ParameterStyle = SoapParameterStyle.Bare)]
        public string VerifyFaceAuthWithEncoding(string lanId, string originator,float[] snapEncodedData,
                                                 string isRealFace,string snapDataUrl)
        {
            try
            {
                log.Info(lanId + " VerifyFaceAuthWithEncoding: lanId=" + lanId + ", isRealFace=" + isRealFace +
                         ", snapDataUrl="+ snapDataUrl +", originator=" + originator);

                var url = ConfigurationManager.AppSettings["RESTURL"];

                // From here on the operations return the upstream content whatever its status
                // code, so an upstream error body passes straight through to the caller.
                var client1 = new RestClient(url + "VerifyFaceAuthWithEncoding");
                var request1 = new RestRequest(Method.POST);

                // snapEncodedData serializes as a JSON array of numbers (null if the array is
                // null); isRealFace is sent under the lowercase key "isrealface", the same key
                // VerifyFaceImages uses.
                var requestBody = new
                {
                    snapEncodedData = snapEncodedData,
                    snapDataUrl = snapDataUrl,
                    lanId = lanId,
                    originator = originator,
                    isrealface = isRealFace
                };

                request1.AddHeader("cache-control", "no-cache");
                request1.AddHeader("content-type", "application/json");
                string requestJson = JsonConvert.SerializeObject(requestBody);
                request1.AddParameter("application/json", requestJson, ParameterType.RequestBody);

                IRestResponse response1 = client1.Execute(request1);

                if (response1 == null)
                {
                    log.Info(lanId + " response is null");
                    // A null response yields an empty string with the ASMX status left unchanged.
                    return "";
                }

                // A transport failure typically arrives here as empty content rather than an
                // exception, so the caller gets an empty string with a normal status.
                return response1.Content ;
            }
            catch (HttpException httpEx)
            {
                log.Error(string.Format("{0} HttpException in VerifyFaceAuthWithEncoding: {1}", lanId, httpEx));
                // Same mapping as VerifyFaceImages: an HttpException's code becomes both the
                // response status and the returned text.
                Context.Response.StatusCode = httpEx.GetHttpCode();
                return Context.Response.StatusCode.ToString();
            }
            catch (Exception ex)
            {
                log.Error(string.Format("{0} Exception in VerifyFaceAuthWithEncoding: {1}", lanId, ex));
                // Every other exception is reported as status 404 and the string "404".
                Context.Response.StatusCode = 404;
                return Context.Response.StatusCode.ToString();
            }
        }

        /// <summary>
        /// Add Or Update Profile pic
        /// </summary>
        [WebMethod]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        [SoapDocumentMethod(ParameterStyle = SoapParameterStyle.Bare)]
        public string AddOrUpdateProfilePic(string lanId, string profilePic, string requestType)
        {
            try
            {
                log.Info(lanId + " AddOrUpdateProfilePic: lanId=" + lanId + ", profilepic=" + profilePic + ", requesttype=" + requestType);

                var url = ConfigurationManager.AppSettings["RESTURL"];

                var client1 = new RestClient(url + "AddOrUpdateProfilePic");
                var request1 = new RestRequest(Method.POST);

                // requestType is forwarded without checking; whether it means add or update is
                // decided by the upstream.
                var requestBody = new
                {
                    lanId = lanId,
                    profilePic = profilePic,
                    requestType = requestType
                };

                request1.AddHeader("cache-control", "no-cache");
                request1.AddHeader("content-type", "application/json");
                string requestJson = JsonConvert.SerializeObject(requestBody);
                request1.AddParameter("application/json", requestJson, ParameterType.RequestBody);

                IRestResponse response1 = client1.Execute(request1);

                if (response1 == null)
                {
                    log.Info(lanId + " response is null");
                    return "";
                }

                // Returned regardless of status code, so callers must inspect the content to tell
                // success from failure.
                return response1.Content;
            }
            catch (HttpException httpEx)
            {
                log.Error(string.Format("{0} HttpException in AddOrUpdateProfilePic: {1}", lanId, httpEx));
                Context.Response.StatusCode = httpEx.GetHttpCode();
                return Context.Response.StatusCode.ToString();
            }
            catch (Exception ex)
            {
                log.Error(string.Format("{0} Exception in AddOrUpdateProfilePic: {1}", lanId, ex));
                Context.Response.StatusCode = 404;
                return Context.Response.StatusCode.ToString();
            }
        }

        /// <summary>
        /// Deletes Profile pic
        /// </summary>
        [WebMethod]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        [SoapDocumentMethod(ParameterStyle = SoapParameterStyle.Bare)]
        public string DeleteProfilePic(string lanId)
        {
            try
            {
                log.Info(lanId + " DeleteProfilePic: lanId=" + lanId);

                var url = ConfigurationManager.AppSettings["RESTURL"];

                var client1 = new RestClient(url + "DeleteProfilePic");
                var request1 = new RestRequest(Method.POST);

                // The body carries only the identifier, sent as a POST to the delete endpoint
                // rather than an HTTP DELETE.
                var requestBody = new
                {
                    lanId = lanId
                };

                request1.AddHeader("cache-control", "no-cache");
                request1.AddHeader("content-type", "application/json");
                string requestJson = JsonConvert.SerializeObject(requestBody);
                request1.AddParameter("application/json", requestJson, ParameterType.RequestBody);

                IRestResponse response1 = client1.Execute(request1);

                if (response1 == null)
                {
                    log.Info(lanId + " response is null");
                    return "";
                }

                return response1.Content;
            }
            catch (HttpException httpEx)
            {
                log.Error(string.Format("{0} HttpException in DeleteProfilePic: {1}", lanId, httpEx));
                Context.Response.StatusCode = httpEx.GetHttpCode();
                return Context.Response.StatusCode.ToString();
            }
            catch (Exception ex)
            {
                log.Error(string.Format("{0} Exception in DeleteProfilePic: {1}", lanId, ex));
                Context.Response.StatusCode = 404;
                return Context.Response.StatusCode.ToString();
            }
        }

        /// <summary>
        /// Initiate Ekyc Request
        /// </summary>
        [WebMethod]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        [SoapDocumentMethod(ParameterStyle = SoapParameterStyle.Bare)]
        public string InitiateEkycRequest(string sessionId,string aadharImagePath, string agentId, string dateTime)
        {
            try
            {
                // Runs before the request so that any custom validation callback set elsewhere in
                // the process is cleared and this HTTPS call uses default validation.
                ServerCertificateValidation();

                log.Info(agentId + " InitiateEkycRequest: sessionId: " + sessionId + ", aadharImagePath: " + aadharImagePath + 
                    ", agentId: " + agentId+", dateTime: "+ dateTime);

                var url = ConfigurationManager.AppSettings["RESTURL"];

                // The endpoint name is spelled "InitiateEKYCRequest", differing in case from this
                // method's name, and is appended exactly as written.
                var client1 = new RestClient(url + "InitiateEKYCRequest");
                var request1 = new RestRequest(Method.POST);

                // dateTime is forwarded as the caller's string with no parsing or format check
                // here.
                var requestBody = new
                {
                    sessionId=sessionId,
                    aadharImagePath = aadharImagePath,
                    agentId = agentId,
                    dateTime = dateTime
                };

                request1.AddHeader("cache-control", "no-cache");
                request1.AddHeader("content-type", "application/json");
                string requestJson = JsonConvert.SerializeObject(requestBody);
                request1.AddParameter("application/json", requestJson, ParameterType.RequestBody);

                IRestResponse response1 = client1.Execute(request1);

                if (response1 == null)
                {
                    // A null response returns an empty string without a log entry, unlike the face
                    // and profile operations.
                    return "";
                }

                return response1.Content;
            }
            catch (Exception ex)
            {
                // Every failure, including missing configuration, is logged and returned as an
                // empty string with the status left unchanged, so callers cannot tell a failure
                // from an empty upstream body.
                log.Error(string.Format("{0} Exception in InitiateEkycRequest: {1}", agentId, ex));
                return "";
            }
        }

        /// <summary>
        /// Validates face images and returns response
        /// </summary>
        [WebMethod]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        [SoapDocumentMethod(ParameterStyle = SoapParameterStyle.Bare)]
        public string ValidateFaceImages(string sessionId,string fileName)
        {
            try
            {
                // Clears the process-wide certificate callback before the outbound call, as
                // InitiateEkycRequest does.
                ServerCertificateValidation();

                log.Info(sessionId + " ValidateFaceImages: sessionId: " + sessionId + ", fileName: " + fileName);

                var url = ConfigurationManager.AppSettings["RESTURL"];

                var client1 = new RestClient(url + "ValidateFaceImages");
                var request1 = new RestRequest(Method.POST);

                // sessionId and fileName are forwarded unchanged; resolving the file is left to
                // the upstream.
                var requestBody = new
                {
                    sessionId = sessionId,
                    fileName = fileName
                };

                request1.AddHeader("cache-control", "no-cache");
                request1.AddHeader("content-type", "application/json");
                string requestJson = JsonConvert.SerializeObject(requestBody);
                request1.AddParameter("application/json", requestJson, ParameterType.RequestBody);

                IRestResponse response1 = client1.Execute(request1);

                if (response1 == null)
                {
                    return "";
                }

                return response1.Content;
            }
            catch (Exception ex)
            {
                // Failures are logged under the sessionId and returned as an empty string rather
                // than a status code.
                log.Error(string.Format("{0} Exception in ValidateFaceImages: {1}", sessionId, ex));
                return "";
            }
        }

        /// <summary>
        /// Retrieves OCR data(Address,PIN,Gender,Name,Date Of Birth,house number,district,street)
        /// </summary>
        [WebMethod]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        [SoapDocumentMethod(ParameterStyle = SoapParameterStyle.Bare)]
        public string GetOCRDataFromImage(string sessionId)
        {
            try
            {
                // Clears the certificate callback before calling the upstream, like the other eKYC
                // operations.
                ServerCertificateValidation();

                log.Info(sessionId + " GetOCRDataFromImage: sessionId: " + sessionId);

                var url = ConfigurationManager.AppSettings["RESTURL"];

                var client1 = new RestClient(url + "GetOCRDataFromImage");
                var request1 = new RestRequest(Method.POST);

                // Only the sessionId is sent, so the upstream must find the image from that
                // session itself.
                var requestBody = new
                {
                    sessionId = sessionId
                };

                request1.AddHeader("cache-control", "no-cache");
                request1.AddHeader("content-type", "application/json");
                string requestJson = JsonConvert.SerializeObject(requestBody);
                request1.AddParameter("application/json", requestJson, ParameterType.RequestBody);

                IRestResponse response1 = client1.Execute(request1);

                if (response1 == null)
                {
                    return "";
                }

                return response1.Content;
            }
            catch (Exception ex)
            {
                // As in the other eKYC operations, any exception becomes an empty string with no
                // status change.
                log.Error(string.Format("{0} Exception in GetOCRDataFromImage: {1}", sessionId, ex));
                return "";
            }
        }

        /// <summary>
        /// Register user Data and compare Aadhar card photo with 
        /// uploaded profile picture to verify user's identity.
        /// </summary>
        [WebMethod]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        [SoapDocumentMethod(ParameterStyle = SoapParameterStyle.Bare)]
        public string RegisterDataWithFace(string userName, string firstName, string lastName, string profilePic)
        {
            try
            {
                // Logs only the user name and first name; lastName and the picture data are left
                // out of the log.
                log.Info(userName + " RegisterDataWithFace: firstName=" + firstName);

                var url = ConfigurationManager.AppSettings["RESTURL"];

                var client1 = new RestClient(url + "RegisterDataWithFace");
                var request1 = new RestRequest(Method.POST);

                // profilePic is forwarded in whatever encoding the caller supplied, with no
                // decoding or size check here.
                var requestBody = new
                {
                    userName = userName,
                    firstName = firstName,
                    lastName = lastName,
                    profilePic = profilePic
                };

                request1.AddHeader("cache-control", "no-cache");
                request1.AddHeader("content-type", "application/json");
                string requestJson = JsonConvert.SerializeObject(requestBody);
                request1.AddParameter("application/json", requestJson, ParameterType.RequestBody);

                IRestResponse response1 = client1.Execute(request1);

                if (response1 == null)
                {
                    log.Info(userName + " response is null");
                    return "";
                }

                return response1.Content;
            }
            catch (HttpException httpEx)
            {
                log.Error(string.Format("{0} HttpException in RegisterDataWithFace: {1}", userName, httpEx));
                // Maps an HttpException to the response status and returns that code as text, like
                // the other face and profile operations.
                Context.Response.StatusCode = httpEx.GetHttpCode();
                return Context.Response.StatusCode.ToString();
            }
            catch (Exception ex)
            {
                log.Error(string.Format("{0} Exception in RegisterDataWithFace: {1}", userName, ex));
                // Any other failure becomes status 404 with the text "404".
                Context.Response.StatusCode = 404;
                return Context.Response.StatusCode.ToString();
            }
        }

        /// <summary>
        /// Assigning null removes any custom callback, so HTTPS connections made afterwards fall
        /// back to the framework's default certificate validation; the setting is static and
        /// applies to every outbound request in the app domain. It has no WebMethod attribute, so
        /// it is not exposed as a service operation.
        /// </summary>
        public void ServerCertificateValidation()
        {
            ServicePointManager.ServerCertificateValidationCallback = null;
        }
    }
}
