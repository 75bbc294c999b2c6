/*
 * Calls the central registry's JSON web API. Each public method builds a Request, and Call stamps
 * the shared Identity from settings, POSTs the JSON to the base URL plus the method name, and
 * unwraps a Response<T> envelope. Transport errors, a null answer and an envelope flagged
 * ResponseError all surface as ExceptionSyncHttp, so callers see one exception type for these
 * cases.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Velsavia.DTO;

namespace BikeGuard.Core.Mivirix
{
    /// <summary>
    /// Chyba komunikace s centralnim registrem
    /// </summary>
    public class ExceptionSyncHttp : Exception
    {
        public ExceptionSyncHttp(string message, Exception inner = null)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Klient web API centralniho registru (JSON pres HTTP POST na {CentralUrl}/api/{metoda})
    /// </summary>
    public class Connector
    {
        /// <summary>
        /// One request shape serves every method; fields a method does not use stay at their
        /// defaults and are still serialized.
        /// </summary>
        private class Request
        {
            public Identity Identity { get; set; }
            public int ID { get; set; }
            public int Index { get; set; }
            public string Code { get; set; }
            public RegSubjectSave Bike { get; set; }
        }

        /// <summary>
        /// Envelope deriving from Base, which supplies the ResponseError flag and the
        /// ResponseMessage read by Call.
        /// </summary>
        private class Response<T> : Base
        {
            public T Data { get; set; }
        }

        private readonly string m_url;
        private readonly Identity m_identity;

        public Connector()
        {
            // TrimEnd makes a setting with or without a trailing slash give the same base, ending
            // in /api/.
            m_url = Helper.Settings.CentralUrl.TrimEnd('/') + "/api/";
            m_identity = new Identity { Email = Helper.Settings.CentralEmail, Key = Helper.Settings.CentralApiKey };
        }

        public List<RegSubject> LoadBikes()
        {
            return Call<List<RegSubject>>("LoadBikes", new Request());
        }

        public RegSubjectSave LoadDetailBike(int id)
        {
            return Call<RegSubjectSave>("LoadDetailBike", new Request { ID = id });
        }

        public byte[] LoadPhoto(int id, int index)
        {
            return Call<byte[]>("LoadPhoto", new Request { ID = id, Index = index });
        }

        public Organisation GetOrganisation(string code)
        {
            return Call<Organisation>("GetOrganisation", new Request { Code = code });
        }

        public void SaveBike(RegSubjectSave bike)
        {
            // The response payload is ignored; only an error raised by Call matters here.
            Call<object>("SaveBike", new Request { Bike = bike });
        }

        private T Call<T>(string method, Request request)
        {
            request.Identity = m_identity;
            string answer;
            try
            {
                using (var client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    answer = client.UploadString(m_url + method, JsonConvert.SerializeObject(request));
                }
            }
            catch (WebException ex)
            {
                // The method name is prefixed so the message shows which call failed; the original
                // exception is kept as inner.
                throw new ExceptionSyncHttp(method + ": " + ex.Message, ex);
            }

            // Malformed JSON is not caught here and escapes as a Json.NET exception.
            var response = JsonConvert.DeserializeObject<Response<T>>(answer);
            if (response == null || response.ResponseError)
                throw new ExceptionSyncHttp(response == null ? method : response.ResponseMessage);
            return response.Data;
        }
    }
}
