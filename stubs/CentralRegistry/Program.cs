// Stand-in for the central registry (Velsavia), which cannot be had here: a small HTTP server on 127.0.0.1
// that speaks the protocol of BikeGuard's Core.Mivirix.Connector (JSON POSTed to /api/{method}, answered
// as { ResponseError, ResponseMessage, Data }) for one organisation, keeping in memory the bikes it is sent.
// Arguments: port, organisation code, e-mail, API key, allow restore (true/false).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Velsavia.DTO;

namespace CentralRegistry
{
    public class Request
    {
        public Identity Identity { get; set; }
        public int ID { get; set; }
        public int Index { get; set; }
        public string Code { get; set; }
        public RegSubjectSave Bike { get; set; }
    }

    public class Response : Base
    {
        public object Data { get; set; }
    }

    public static class Program
    {
        private class Stored
        {
            public int ID;
            public DateTime DateReg;
            public RegSubjectSave Bike;
        }

        private static readonly Dictionary<int, Stored> Bikes = new Dictionary<int, Stored>();
        private static Organisation s_organisation;
        private static string s_email, s_key;

        public static void Main(string[] args)
        {
            s_organisation = new Organisation { Code = args[1], Name = args[1], AllowRestore = args.Length > 4 && bool.Parse(args[4]) };
            s_email = args[2];
            s_key = args[3];
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Central registry stand-in on http://127.0.0.1:" + args[0] + "/");
            while (true)
            {
                var context = listener.GetContext();
                Response response;
                try
                {
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    response = Answer(context.Request.Url.AbsolutePath.Replace("/api/", ""), JsonConvert.DeserializeObject<Request>(body));
                }
                catch (Exception e)
                {
                    response = new Response { ResponseError = true, ResponseMessage = e.Message };
                }
                var buffer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(response));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(buffer, 0, buffer.Length);
                context.Response.Close();
            }
        }

        private static Response Answer(string method, Request request)
        {
            var response = new Response();
            if (request == null || request.Identity == null || request.Identity.Email != s_email || request.Identity.Key != s_key)
            {
                Base.CreateAuthorizeFail(response);
                return response;
            }
            lock (Bikes)
            {
                switch (method)
                {
                    case "SaveBike":
                        Stored stored;
                        if (!Bikes.TryGetValue(request.Bike.RegNumber, out stored))
                            Bikes[request.Bike.RegNumber] = stored = new Stored { ID = Bikes.Count + 1, DateReg = DateTime.Now };
                        stored.Bike = request.Bike;
                        break;
                    case "LoadBikes":
                        response.Data = Bikes.Values.OrderBy(p => p.ID).Select(p => new RegSubject
                        {
                            ID = p.ID, CodeMicro = p.Bike.CodeMicro, RegNumber = p.Bike.RegNumber, DateReg = p.DateReg, State = p.Bike.State
                        }).ToList();
                        break;
                    case "LoadDetailBike":
                        var bike = Find(request.ID).Bike;
                        response.Data = new RegSubjectSave
                        {
                            CodeMicro = bike.CodeMicro, RegNumber = bike.RegNumber, State = bike.State, Name = bike.Name, Desc = bike.Desc,
                            SerialNumber = bike.SerialNumber, CodeType = bike.CodeType, Group = bike.Group,
                            Photos = (bike.Photos ?? new Photo[0]).Select(p => new Photo { ContentType = p.ContentType, Index = p.Index, Note = p.Note }).ToArray(),
                        };
                        break;
                    case "LoadPhoto":
                        var photo = (Find(request.ID).Bike.Photos ?? new Photo[0]).FirstOrDefault(p => p.Index == request.Index);
                        if (photo == null)
                            throw new InvalidOperationException("Photo " + request.Index + " of " + request.ID + " not found");
                        response.Data = photo.Image;
                        break;
                    case "GetOrganisation":
                        if (request.Code != s_organisation.Code)
                            throw new InvalidOperationException("Organisation " + request.Code + " not found");
                        response.Data = s_organisation;
                        break;
                    default:
                        throw new InvalidOperationException("Unknown method " + method);
                }
            }
            return response;
        }

        private static Stored Find(int regNumber)
        {
            Stored stored;
            if (!Bikes.TryGetValue(regNumber, out stored))
                throw new InvalidOperationException("Registration number " + regNumber + " not found");
            return stored;
        }
    }
}
