/*
 * Drives each web method of the hosted service over HTTP with JSON bodies and checks the JSON
 * answers. Call posts the parameters and unwraps the "d" property that wraps each result. Answer
 * also requires status 200 and parses d, which itself holds JSON text. Tests use fresh GUIDs for
 * lanId, sessionId or userName, so state the server keeps between calls does not collide across
 * tests or runs. The eKYC tests call InitiateEkycRequest first to create the session that the
 * later call names.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Calls the hosted web service as its JSON callers do; run.sh starts it with the REST stand-in.
    /// </summary>
    public class ProxyTests
    {
        private const string ServiceUrl = "http://127.0.0.1:8080/Proxy1.asmx/";

        private static (HttpStatusCode status, string d) Call(string method, object parameters)
        {
            var request = (HttpWebRequest)WebRequest.Create(ServiceUrl + method);
            request.Method = "POST";
            request.ContentType = "application/json; charset=utf-8";
            // The anonymous object's property names become the JSON keys, so they must match the
            // web method's parameter names.
            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(parameters));
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            HttpWebResponse response;
            // GetResponse throws WebException for error statuses such as 400. The filter recovers
            // the response so the caller can inspect its status and body, while a failure with no
            // response, such as a refused connection, still propagates.
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException ex) when (ex.Response != null) { response = (HttpWebResponse)ex.Response; }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return (response.StatusCode, (string)JObject.Parse(reader.ReadToEnd())["d"]);
        }

        private static JObject Answer(string method, object parameters)
        {
            var (status, d) = Call(method, parameters);
            Assert.Equal(HttpStatusCode.OK, status);
            // d is a JSON string that holds another JSON document, hence the second parse.
            return JObject.Parse(d);
        }

        private static string NewId() => Guid.NewGuid().ToString("N");

        /// <summary>
        /// Builds the parameters InitiateEkycRequest takes; only the session id and the image path
        /// vary between tests.
        /// </summary>
        private static object Session(string sessionId, string aadharImagePath) =>
            new { sessionId, aadharImagePath, agentId = "agent7", dateTime = "2026-12-13T10:00:00" };

        [Fact]
        public void VerifyFaceImagesReturnsTheServersMatch()
        {
            JObject answer = Answer("VerifyFaceImages", new { snapdata = "abcd", snaptype = "I", pptype = "S",
                agentId = "agent7", originator = "test", ppdata = "abce", isrealface = "true" });
            Assert.True((bool)answer["face_found_in_image"]);
            Assert.Equal("75.00", (string)answer["face_authenticated_percentage"]);
        }

        [Fact]
        public void VerifyFaceImagesAnswers400WhenTheServerRefuses()
        {
            // The only difference from the success case is the empty snapdata, and the refusal
            // arrives as status 400 with d holding the text "400".
            var (status, d) = Call("VerifyFaceImages", new { snapdata = "", snaptype = "I", pptype = "S",
                agentId = "agent7", originator = "test", ppdata = "abce", isrealface = "true" });
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("400", d);
        }

        [Fact]
        public void VerifyFaceAuthWithEncodingMatchesAStoredProfilePic()
        {
            string lanId = NewId();
            // Stores a profile picture for the new lanId first, so the verification has a stored
            // picture to compare against.
            Answer("AddOrUpdateProfilePic", new { lanId, profilePic = "cGljdHVyZQ==", requestType = "add" });
            JObject answer = Answer("VerifyFaceAuthWithEncoding", new { lanId, originator = "test",
                snapEncodedData = new[] { 0.25f, -0.5f }, isRealFace = "true", snapDataUrl = "snap.png" });
            Assert.True((bool)answer["face_found_in_image"]);
            Assert.Equal("100", (string)answer["face_authenticated_percentage"]);
        }

        [Fact]
        public void AddOrUpdateProfilePicStoresThePicture()
        {
            string lanId = NewId();
            JObject answer = Answer("AddOrUpdateProfilePic", new { lanId, profilePic = "cGljdHVyZQ==", requestType = "add" });
            Assert.Equal(lanId, (string)answer["lanId"]);
            Assert.Equal("added", (string)answer["status"]);
        }

        [Fact]
        public void DeleteProfilePicRemovesTheStoredPicture()
        {
            string lanId = NewId();
            Answer("AddOrUpdateProfilePic", new { lanId, profilePic = "cGljdHVyZQ==", requestType = "add" });
            // Adding first means there is a stored picture to delete.
            Assert.True((bool)Answer("DeleteProfilePic", new { lanId })["deleted"]);
        }

        [Fact]
        public void InitiateEkycRequestStartsASession()
        {
            string sessionId = NewId();
            // The image path need not exist for a session to be started.
            JObject answer = Answer("InitiateEkycRequest", Session(sessionId, "/nonexistent/aadhar.png"));
            Assert.Equal(sessionId, (string)answer["sessionId"]);
            Assert.Equal("initiated", (string)answer["status"]);
        }

        [Fact]
        public void ValidateFaceImagesChecksTheFileOfTheSession()
        {
            // GetTempFileName creates an empty file, so the path handed to the session exists.
            string sessionId = NewId(), file = Path.GetTempFileName();
            Answer("InitiateEkycRequest", Session(sessionId, file));
            Assert.True((bool)Answer("ValidateFaceImages", new { sessionId, fileName = file })["exists"]);
        }

        [Fact]
        public void GetOCRDataFromImageReturnsTheFieldsOfTheSessionsImage()
        {
            string sessionId = NewId(), file = Path.GetTempFileName();
            // Writes the image file as plain "Key: value" lines, and the test then expects those
            // keys as fields of the answer.
            File.WriteAllText(file, "Name: Asha Rao\nGender: F\nPIN: 411001\n");
            Answer("InitiateEkycRequest", Session(sessionId, file));
            JObject answer = Answer("GetOCRDataFromImage", new { sessionId });
            Assert.Equal("Asha Rao", (string)answer["Name"]);
            Assert.Equal("411001", (string)answer["PIN"]);
        }

        [Fact]
        public void EkycCallsForAnUnknownSessionPassTheServersErrorThrough()
        {
            string sessionId = NewId();
            // The unknown-session error comes back inside a 200 answer as an error field, since
            // Answer fails on any other status.
            Assert.Equal("unknown sessionId " + sessionId, (string)Answer("GetOCRDataFromImage", new { sessionId })["error"]);
        }

        [Fact]
        public void RegisterDataWithFaceRegistersTheUser()
        {
            string userName = NewId();
            JObject answer = Answer("RegisterDataWithFace", new { userName, firstName = "Asha", lastName = "Rao", profilePic = "cGljdHVyZQ==" });
            Assert.Equal(userName, (string)answer["userName"]);
            Assert.Equal("Asha Rao", (string)answer["name"]);
        }
    }
}
