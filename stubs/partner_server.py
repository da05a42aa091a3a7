#!/usr/bin/env python3
"""Stand-in for the partner services no one can reach from here: the account API that the setting Map:URL
names and the SMS gateway that QuanLy posts to (SMS:URL). Python 3 standard library only; answers from
partner_data.json beside it. Usage: partner_server.py [port] (default 8099), on 127.0.0.1.

  GET  /api/v1/account-list-by-customerid?customerId=  the customer's accounts
  GET  /api/v1/account-info?accountNo=                 one account
  GET  /api/v1/saving-trans-hist?<field>=<value>&...   the transactions matching every given field
  POST /sms/send   (Authorization: Bearer <sms_token>) keeps a message that has a phone and a text
  GET  /sms/sent                                       the messages kept so far
"""
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, urlsplit

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "partner_data.json"), encoding="utf-8") as f:
    DATA = json.load(f)
SENT = []


def reply(ok, result=None, message="", code=200):
    return {"isSuccess": ok, "code": code, "message": message if message or not ok else "Success", "result": result}


def account_fields(account):
    return {k: v for k, v in account.items() if k != "customerId"}


class Handler(BaseHTTPRequestHandler):
    def send(self, status, body):
        data = json.dumps(body).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        url = urlsplit(self.path)
        query = dict(parse_qsl(url.query, keep_blank_values=True))
        if url.path == "/api/v1/account-list-by-customerid":
            customer = query.get("customerId", "")
            if customer not in DATA["customers"]:
                return self.send(200, reply(False, message="Customer %s not found" % customer, code=404))
            accounts = [account_fields(a) for a in DATA["accounts"] if a["customerId"] == customer]
            return self.send(200, reply(True, {"customerId": customer, "accountList": accounts}))
        if url.path == "/api/v1/account-info":
            found = [account_fields(a) for a in DATA["accounts"] if a["accountNo"] == query.get("accountNo")]
            if not found:
                return self.send(200, reply(False, message="Account not found", code=404))
            return self.send(200, reply(True, found[0]))
        if url.path == "/api/v1/saving-trans-hist":
            found = [t for t in DATA["transactions"] if all(t.get(k) == v for k, v in query.items())]
            return self.send(200, reply(True, found) if found else reply(False, [], "No transactions found", 404))
        if url.path == "/sms/sent":
            return self.send(200, SENT)
        self.send(404, {"message": "not found"})

    def do_POST(self):
        if urlsplit(self.path).path != "/sms/send":
            return self.send(404, {"message": "not found"})
        if self.headers.get("Authorization") != "Bearer " + DATA["sms_token"]:
            return self.send(401, {"message": "invalid token"})
        try:
            sms = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"null")
        except ValueError:
            sms = None
        if not isinstance(sms, dict) or not sms.get("phone") or not sms.get("text"):
            return self.send(400, {"message": "phone and text are required"})
        SENT.append(sms)
        self.send(200, {"message": "accepted", "id": len(SENT)})

    def log_message(self, format, *args):
        sys.stderr.write("partner_server: " + (format % args) + "\n")


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8099
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
