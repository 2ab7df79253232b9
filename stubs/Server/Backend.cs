// Stand-in for the app's REST backend: answers api/v1 from data.json, users and favourites in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Rentatia.Server
{
    sealed class Backend
    {
        const string Images = "http://rentatia.example/images/";
        static readonly JsonSerializerOptions Json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        // GET lists straight from the data file, and link rows built from each restaurant's id lists.
        static readonly Dictionary<string, string> Lists = new()
        {
            ["ciudad"] = "Ciudades", ["distrito"] = "Distritos", ["tipocomida"] = "TiposComida", ["servicio"] = "Servicios",
        };
        static readonly Dictionary<string, (string List, string Field)> Links = new()
        {
            ["restaurante_tipocomida"] = ("TiposComida", "TipoComida"),
            ["restaurante_servicio"] = ("Servicios", "Servicio"),
            ["restaurante_metodopago"] = ("MetodosPago", "MetodoPago"),
        };

        sealed record Offer(int Id, int Rest, DateTime Start, DateTime End, double Lat, double Lng, JsonObject Json);
        sealed record Fav(int Id, JsonNode Usuario, int? Oferta, int? Rest);

        readonly object gate = new();
        readonly JsonObject data;
        readonly SortedDictionary<int, JsonObject> rests = new();
        readonly List<Offer> offers = new();
        readonly List<JsonObject> users = new();
        readonly List<Fav> favs = new();
        int nextUser = 1, nextFav = 1;

        /// <summary>Offer starts in the file are hours from now (this server's start), in local time.</summary>
        public Backend(string file)
        {
            data = JsonNode.Parse(File.ReadAllText(file)).AsObject();
            var now = DateTime.Now;
            now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
            int horario = 0;
            foreach (JsonObject r in data["Restaurantes"].AsArray())
            {
                int id = (int)r["Id"];
                var j = r.DeepClone().AsObject();
                foreach (var k in new[] { "Horarios", "TiposComida", "Servicios", "MetodosPago" })
                    j.Remove(k);
                var horas = new JsonArray();
                foreach (var h in r["Horarios"].AsArray())
                    foreach (var d in h["Dias"].AsArray())
                        horas.Add(new JsonObject
                        {
                            ["Id"] = ++horario, ["Dia"] = ((DayOfWeek)(int)d).ToString(),
                            ["Apertura"] = "2000-01-01T" + (string)h["Apertura"] + ":00",
                            ["Cierre"] = "2000-01-01T" + (string)h["Cierre"] + ":00",
                            ["HorarioTipo"] = h["HorarioTipo"].DeepClone(),
                        });
                j["HorariosCollection"] = horas;
                j["ImagenPrincipal"] = Image(id, $"restaurante-{id}.jpg");
                rests[id] = j;
            }
            foreach (JsonObject o in data["Ofertas"].AsArray())
            {
                int id = (int)o["Id"], rid = (int)o["Restaurante"];
                var start = now.AddHours((double)o["InicioHoras"]);
                var j = o.DeepClone().AsObject();
                foreach (var k in new[] { "InicioHoras", "Restaurante", "Imagenes" })
                    j.Remove(k);
                j["FechaOferta"] = start.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
                j["ComoParticipar"] ??= data["ComoParticipar"].DeepClone();
                j["Condiciones"] ??= data["Condiciones"].DeepClone();
                var pres = new JsonArray();
                for (int i = 1; i <= ((int?)o["Imagenes"] ?? 3); i++)
                    pres.Add(Image(id * 10 + i, $"oferta-{id}-{i}.jpg"));
                j["Presentacion"] = pres;
                j["ImagenPrincipal"] = Image(id * 10 + 1, $"oferta-{id}-1.jpg");
                double lat = (double)rests[rid]["Latitud"], lng = (double)rests[rid]["Longitud"];
                j["Latitud"] = lat;
                j["Longitud"] = lng;
                offers.Add(new Offer(id, rid, start, start.AddHours((int)o["Duracion"]), lat, lng, j));
            }
        }

        public async Task Handle(HttpContext c)
        {
            var body = await new StreamReader(c.Request.Body).ReadToEndAsync();
            var (status, json) = Answer(c.Request.Method, c.Request.Path.Value ?? "", c.Request.Query, body);
            c.Response.StatusCode = status;
            if (json != null)
            {
                c.Response.ContentType = "application/json; charset=utf-8";
                await c.Response.WriteAsync(json.ToJsonString(Json));
            }
        }

        (int, JsonNode) Answer(string method, string path, IQueryCollection q, string body)
        {
            var seg = path.ToLowerInvariant().Trim('/').Split('/');
            if (seg.Length is < 3 or > 4 || seg[0] != "api" || seg[1] != "v1")
                return (404, null);
            string name = seg[2];
            bool hasId = seg.Length == 4;
            int id = 0;
            if (hasId && !int.TryParse(seg[3], NumberStyles.None, CultureInfo.InvariantCulture, out id))
                return (404, null);
            lock (gate)
            {
                bool known = hasId
                    ? name switch
                    {
                        "oferta" => offers.Any(o => o.Id == id),
                        "restaurante" => rests.ContainsKey(id),
                        "favoritos" => favs.Any(f => f.Id == id),
                        _ => false,
                    }
                    : name is "usuario" or "favoritos" or "oferta" or "restaurante" || Lists.ContainsKey(name) || Links.ContainsKey(name);
                if (!known)
                    return (404, null);
                JsonObject input = null;
                if (method == "POST")
                {
                    try { input = JsonNode.Parse(body) as JsonObject; } catch (JsonException) { }
                    if (input == null)
                        return (400, null);
                }
                var now = DateTime.Now;
                double? lat = Number(q, "latitud"), lng = Number(q, "longitud"), max = Number(q, "DistanciaEnMts");
                switch ((method, name, hasId))
                {
                    case ("GET", "usuario", false):
                        string guid = q["Guid"];
                        return (200, new JsonArray(users
                            .Where(u => guid == null || string.Equals((string)u["Guid"], guid, StringComparison.OrdinalIgnoreCase))
                            .Select(u => u.DeepClone()).ToArray()));
                    case ("POST", "usuario", false):
                        int uid = (int?)input["Id"] ?? 0;
                        if (uid == 0)
                        {
                            input["Id"] = nextUser++;
                            users.Add(input);
                            return (200, null);
                        }
                        var user = users.FirstOrDefault(u => (int)u["Id"] == uid);
                        if (user == null)
                            return (404, null);
                        user["Token"] = input["Token"]?.DeepClone();
                        return (200, null);
                    case ("GET", "favoritos", false):
                        return (200, new JsonArray(favs.Select(f => (JsonNode)FavJson(f, now)).ToArray()));
                    case ("POST", "favoritos", false):
                        var usuario = input["Usuario"];
                        int? oid = (int?)input["Oferta"]?["Id"], rid = (int?)input["Restaurante"]?["Id"];
                        if (usuario?["Id"] == null || oid == null && rid == null)
                            return (400, null);
                        if (oid != null && !offers.Any(o => o.Id == oid) || rid != null && !rests.ContainsKey(rid.Value))
                            return (404, null);
                        favs.Add(new Fav(nextFav++, usuario.DeepClone(), oid, rid));
                        return (200, null);
                    case ("DELETE", "favoritos", true):
                        favs.RemoveAll(f => f.Id == id);
                        return (200, null);
                    case ("GET", "oferta", false):
                        return (200, new JsonArray(offers
                            .Select(o => OfferJson(o, now, lat, lng))
                            .Where(o => max == null || (double)o["Distancia"] <= max)
                            .ToArray()));
                    case ("GET", "oferta", true):
                        return (200, OfferJson(offers.First(o => o.Id == id), now, lat, lng));
                    case ("GET", "restaurante", false):
                        return (200, new JsonArray(rests.Keys.Select(k => (JsonNode)RestJson(k, now)).ToArray()));
                    case ("GET", "restaurante", true):
                        return (200, RestJson(id, now));
                    case ("GET", _, false) when Lists.TryGetValue(name, out var list):
                        return (200, data[list].DeepClone());
                    case ("GET", _, false) when Links.TryGetValue(name, out var link):
                        var rows = new JsonArray();
                        foreach (JsonObject r in data["Restaurantes"].AsArray())
                            foreach (var item in r[link.List].AsArray())
                                rows.Add(new JsonObject
                                {
                                    ["Id"] = rows.Count + 1,
                                    ["Restaurante"] = RestJson((int)r["Id"], now),
                                    [link.Field] = data[link.List].AsArray().First(x => (int)x["Id"] == (int)item).DeepClone(),
                                });
                        return (200, rows);
                }
                return (405, null);
            }
        }

        /// <summary>The restaurant with Ofertas = how many of its offers are active now.</summary>
        JsonObject RestJson(int id, DateTime now)
        {
            var j = rests[id].DeepClone().AsObject();
            j["Ofertas"] = offers.Count(o => o.Rest == id && o.Start < now && o.End >= now);
            return j;
        }

        /// <summary>The offer with its restaurant, and Distancia in metres from lat/lng (0 without them).</summary>
        JsonObject OfferJson(Offer o, DateTime now, double? lat, double? lng)
        {
            var j = o.Json.DeepClone().AsObject();
            j["RestauranteOferta"] = RestJson(o.Rest, now);
            j["Distancia"] = lat != null && lng != null ? Math.Round(Metres(lat.Value, lng.Value, o.Lat, o.Lng)) : 0d;
            return j;
        }

        JsonObject FavJson(Fav f, DateTime now) => new()
        {
            ["Id"] = f.Id,
            ["DeleteMark"] = false,
            ["Usuario"] = (users.FirstOrDefault(u => (int)u["Id"] == (int)f.Usuario["Id"]) ?? f.Usuario).DeepClone(),
            ["Oferta"] = f.Oferta is int oid ? OfferJson(offers.First(o => o.Id == oid), now, null, null) : null,
            ["Restaurante"] = f.Rest is int rid ? RestJson(rid, now) : null,
        };

        static JsonObject Image(int id, string file) => new() { ["Id"] = id, ["Url"] = Images + file };

        static double? Number(IQueryCollection q, string key) =>
            double.TryParse(q[key], NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : null;

        /// <summary>Haversine distance in metres.</summary>
        static double Metres(double lat1, double lng1, double lat2, double lng2)
        {
            double rad = Math.PI / 180, dLat = (lat2 - lat1) * rad, dLng = (lng2 - lng1) * rad;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Pow(Math.Sin(dLng / 2), 2);
            return 6371000 * 2 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }
    }
}
