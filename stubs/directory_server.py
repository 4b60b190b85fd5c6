#!/usr/bin/env python3
"""STAND-IN, not a real service: answers TeamsWizard's directory requests on this machine.

Serves, from the people and organisations in directory.json, the requests that TeamsWizard's
lookups send to tel.search.ch (GET /tel/?was=&key=), klicktel (GET /klicktel/?key=&number=),
ETVInside (POST /api/auth/AccessToken?username=&password=, then POST /api/etv/lookuplight with
the bearer token) and a generic REST directory (GET /rest/<number>, Basic or Bearer auth).
A number, normalised to +41..., matches every entry whose phone or mobile begins with it.
The REST directory answers null for a missing title and leaves out a missing mobile number.
Wrong keys or credentials are refused; "not found" is answered in each service's own way.

  python3 stubs/directory_server.py --port 8080 --key KEY --user USER --password PW --token TOKEN

Prints "listening on PORT" once it serves (--port 0 picks a free port).
"""
import argparse
import base64
import json
import os
import re
import secrets
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, unquote, urlsplit
from xml.sax.saxutils import escape

DATA = os.path.join(os.path.dirname(os.path.abspath(__file__)), "directory.json")


def normalise(number):
    number = re.sub(r"[^\d+]", "", number)
    number = re.sub(r"^00", "+", number)
    return re.sub(r"^0", "+41", number)


def find(number):
    number = normalise(number)
    with open(DATA, encoding="utf-8") as f:
        entries = json.load(f)
    return [e for e in entries if number and any(e.get(k, "").startswith(number) for k in ("phone", "mobile"))]


def national(number):
    return re.sub(r"^\+41", "0", re.sub(r"^\+(?!41)", "00", number))


def telsearch(hits):
    tags = ("type", "name", "firstname", "street", "streetno", "zip", "city", "phone")
    entries = "".join("<entry>" + "".join(f"<tel:{t}>{escape(e.get(t, ''))}</tel:{t}>" for t in tags) + "</entry>"
                      for e in hits)
    return ('<?xml version="1.0" encoding="utf-8"?><feed xmlns="http://www.w3.org/2005/Atom" '
            'xmlns:openSearch="http://a9.com/-/spec/opensearchrss/1.0/" '
            'xmlns:tel="http://tel.search.ch/api/spec/result/1.0/">'
            f"<openSearch:totalResults>{len(hits)}</openSearch:totalResults>{entries}</feed>")


def klicktel(hits):
    entries = [{"entrytype": "business" if e["type"] == "Organisation" else "private",
                "lastname": e["name"], "firstname": e.get("firstname", ""),
                "location": {"street": e["street"], "streetnumber": e["streetno"], "postcode": e["zip"], "city": e["city"]},
                "phonenumbers": [{"number": e["phone"]}]} for e in hits]
    return {"response": {"results": [{"total": len(hits), "entries": entries}]}}


def etvinside(hits):
    def services(e):
        return [{"TypeGrpCode": code, "Value": national(e[key]), "IsNoAdvert": False}
                for code, key in (("TEL", "phone"), ("NATEL", "mobile")) if e.get(key)]
    records = [{"TypeCode": "BUS" if e["type"] == "Organisation" else "PER",
                "EntryAdds": [{"Title": e.get("title", ""), "Firstname": e.get("firstname", ""), "Lastname": e["name"],
                               "Street": e["street"], "StreetSuffix": "", "HouseNo": e["streetno"], "Zip": e["zip"],
                               "Location": e["city"], "Country": e["country"], "Services": services(e)}]} for e in hits]
    data = [{"EtvRecords": records, "SourceInfo": [{"SourceDescription": "Stand-in directory"}]}] if hits else []
    return {"IsError": False, "DataCount": len(hits), "Data": data}


def rest(e):
    org = e["type"] == "Organisation"
    return {"displayName": e["name"] if org else e["firstname"] + " " + e["name"],
            "firstName": "" if org else e["firstname"], "lastName": "" if org else e["name"],
            "title": e.get("title"), "companyName": e["name"] if org else "",
            **({"mobilePhone": e["mobile"]} if "mobile" in e else {}), "phone": e["phone"],
            "street": e["street"] + " " + e["streetno"], "zip": e["zip"], "city": e["city"], "country": e["country"],
            "email": e.get("email", "")}


class Handler(BaseHTTPRequestHandler):
    tokens = set()

    def answer(self, status, body, content_type="application/json"):
        data = (body if isinstance(body, str) else json.dumps(body)).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", content_type + "; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        url = urlsplit(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        auth = self.headers.get("Authorization", "")
        if url.path == "/tel/":
            if query.get("key") != options.key:
                return self.answer(403, "Invalid key", "text/plain")
            return self.answer(200, telsearch(find(query.get("was", ""))), "application/atom+xml")
        if url.path == "/klicktel/":
            if query.get("key") != options.key:
                return self.answer(401, {"error": {"code": 401, "message": "invalid api key"}})
            return self.answer(200, klicktel(find(query.get("number", ""))))
        if url.path.startswith("/rest/"):
            basic = "Basic " + base64.b64encode(f"{options.user}:{options.password}".encode()).decode()
            if auth not in (basic, "Bearer " + options.token):
                return self.answer(401, {"error": "unauthorized"})
            hits = find(unquote(url.path[len("/rest/"):]))
            return self.answer(200, rest(hits[0])) if hits else self.answer(404, {"error": "not found"})
        self.answer(404, {"error": "unknown path"})

    def do_POST(self):
        url = urlsplit(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if url.path == "/api/auth/AccessToken":
            if (query.get("username"), query.get("password")) != (options.user, options.password):
                return self.answer(401, {"error": "invalid credentials"})
            token = secrets.token_hex(16)
            Handler.tokens.add(token)
            return self.answer(200, {"access_token": token, "token_type": "bearer", "expires_in": 3600})
        if url.path == "/api/etv/lookuplight":
            if self.headers.get("Authorization", "")[len("Bearer "):] not in Handler.tokens:
                return self.answer(401, {"error": "invalid token"})
            return self.answer(200, etvinside(find(json.loads(body or b"{}").get("value", ""))))
        self.answer(404, {"error": "unknown path"})

    def log_message(self, format, *args):
        pass


if __name__ == "__main__":
    parser = argparse.ArgumentParser(description="Stand-in directory server for TeamsWizard")
    parser.add_argument("--port", type=int, default=0)
    parser.add_argument("--key", required=True, help="API key of tel.search.ch and klicktel")
    parser.add_argument("--user", required=True, help="user of ETVInside and of REST Basic auth")
    parser.add_argument("--password", required=True)
    parser.add_argument("--token", required=True, help="bearer token of the REST directory")
    options = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", options.port), Handler)
    print(f"listening on {server.server_port}", flush=True)
    server.serve_forever()
