#!/usr/bin/env python3
"""Stands in for the Norroro web service that the add-in talks to.

HTTPS on the address given (default 127.0.0.1:443), standard library only. Everything it
answers comes from a JSON data file that it reads at start and writes back after each change:
users with their flags, sessions, contacts, calendar items (appointments, service calls,
to-dos), action types, tickets, notes, attachments, home page visits and server errors.
Second-factor codes are "mailed" by appending a line "user code" to the outbox file.

    python3 stubs/norroro_server.py --cert cert.pem --key key.pem --data norroro_data.json
        [--host 127.0.0.1] [--port 443] [--outbox norroro_outbox.txt]

It serves the paths that src/Constant.cs and the menus of src/CyviFen.dll.config name (see ROUTES);
path matching ignores case, as ASP.NET does. The sample data's calendar dates may be relative
("today+1T09:00:00"); they are made absolute when the file is loaded, so run it on a copy.
"""

import argparse
import base64
import datetime
import html
import json
import os
import re
import secrets
import ssl
import sys
import threading
import traceback
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit
from xml.sax.saxutils import escape

SESSION_COOKIE = "NorroroAspSessionState"
ERROR_PATH = "/Mvc/Framework/Error.mvc/Index/"
MAX_FAILED_LOGINS = 5
MAX_CODE_ATTEMPTS = 5
CODE_LIFETIME = datetime.timedelta(minutes=10)
MAX_UPLOAD = 15 * 1024 * 1024

LOCK = threading.RLock()
DATA = {}
ARGS = None
# Launch connector state, kept in memory: rxid -> {"post": dict or None, "body": str or None}.
LAUNCH = {}


class Redirect(Exception):
    """Raised by a handler that answers with a 302."""

    def __init__(self, location):
        super().__init__(location)
        self.location = location


class Request:
    """One request as the handlers see it: lower-cased query and form keys, cookies, host."""

    def __init__(self, method, path, query, form, cookies, host, headers=None, body=b""):
        self.method = method
        self.path = path
        self.q = query
        self.form = form
        self.cookies = cookies
        self.host = host
        self.headers = headers or {}
        self.body = body
        self.set_cookie = None  # a session id to hand to the client

    def field(self, name, default=""):
        """A form field, else a query parameter."""
        name = name.lower()
        return self.form.get(name, self.q.get(name, default))


# ---------------------------------------------------------------- data file

def now():
    return datetime.datetime.now().replace(microsecond=0)


def resolve_relative(value):
    """'today+1T09:00:00' (the sample file's relative dates) -> an absolute ISO date-time."""
    m = re.match(r"^today([+-]\d+)?(?:T(\d\d:\d\d(?::\d\d)?))?$", value or "")
    if not m:
        return value
    day = datetime.date.today() + datetime.timedelta(days=int(m.group(1) or 0))
    clock = m.group(2) or "00:00:00"
    if len(clock) == 5:
        clock += ":00"
    return day.isoformat() + "T" + clock


def load_data(path):
    with open(path, encoding="utf-8") as f:
        data = json.load(f)
    for key, empty in (("users", {}), ("sessions", {}), ("contacts", []), ("calendar", []),
                       ("action_types", []), ("tickets", []), ("notes", []), ("attachments", []),
                       ("home_visits", []), ("errors", [])):
        data.setdefault(key, empty)
    data.setdefault("next_id", 1000)
    data.setdefault("rev", max([c.get("rev", 0) for c in data["contacts"]] + [0]))
    for item in data["calendar"]:
        item["start"] = resolve_relative(item.get("start", ""))
        item["end"] = resolve_relative(item.get("end", "")) or item["start"]
    return data


def save():
    tmp = ARGS.data + ".tmp"
    with open(tmp, "w", encoding="utf-8") as f:
        json.dump(DATA, f, indent=1, ensure_ascii=False)
    os.replace(tmp, ARGS.data)


def new_id():
    DATA["next_id"] += 1
    return DATA["next_id"]


def bump_rev():
    DATA["rev"] += 1
    return DATA["rev"]


def find_by_id(object_id):
    """Any stored object (ticket, note, calendar item, contact) with this id, and its kind."""
    for kind in ("tickets", "notes", "calendar", "contacts"):
        for obj in DATA[kind]:
            if str(obj.get("id")) == str(object_id):
                return kind, obj
    return None, None


def contacts_with_email(address):
    address = address.strip().lower()
    return [c for c in DATA["contacts"]
            if not c.get("deleted") and address and c.get("email", "").lower() == address]


def attachments_dir():
    stem = os.path.splitext(os.path.basename(ARGS.data))[0]
    return os.path.join(os.path.dirname(os.path.abspath(ARGS.data)), stem + "_attachments")


# ---------------------------------------------------------------- users and sessions

def get_user(name):
    return DATA["users"].get((name or "").strip().lower())


def new_session(username):
    sid = secrets.token_hex(16)
    DATA["sessions"][sid] = {"user": username.lower(), "created": now().isoformat()}
    return sid


def session_user(req, cookie_only=False):
    """The user of the session the request carries (cookie, or form/query field), or None."""
    sid = req.cookies.get(SESSION_COOKIE)
    if not sid and not cookie_only:
        sid = req.field(SESSION_COOKIE)
    session = DATA["sessions"].get(sid or "")
    if not session:
        return None
    user = get_user(session["user"])
    if user is None or user.get("locked"):
        return None
    return session["user"]


def page_user(req):
    """The session user, else the user whose username/password the form carries (a session is
    then made and handed back)."""
    name = session_user(req)
    if name:
        return name
    user = get_user(req.field("username"))
    if user and not user.get("locked") and not user.get("sso") and not user.get("second_factor") \
            and user.get("password") == req.field("password"):
        req.set_cookie = new_session(req.field("username"))
        return req.field("username").lower()
    return None


def password_ok(user, password):
    """Checks the password; too many failures in a row lock the account."""
    if user.get("password") == password:
        user["failed_logins"] = 0
        return True
    user["failed_logins"] = user.get("failed_logins", 0) + 1
    if user["failed_logins"] >= MAX_FAILED_LOGINS:
        user["locked"] = True
    return False


def zone_mismatch(req, user):
    zone = (user.get("zone") or "").strip().lower()
    return bool(zone) and zone != req.host


def yn(flag):
    return "Y" if flag else "N"


def login_info(status, user=None):
    user = user or {}
    modules = user.get("modules", {})
    factor = {"app": "1", "email": "2"}.get(user.get("second_factor") or "", "0")
    parts = [("status", status),
             ("servicedeskenabled", yn(modules.get("servicedesk"))),
             ("techschedenabled", yn(modules.get("techsched"))),
             ("projectenabled", yn(modules.get("project"))),
             ("accountonly", yn(user.get("account_owner_only"))),
             ("todoenabled", yn(modules.get("todo"))),
             ("notesenabled", yn(modules.get("notes"))),
             ("minversion", user.get("min_version", "")),
             ("curversion", user.get("cur_version", "")),
             ("addresstouse", user.get("zone", "") if status == "ZoneSwitchRequest" else ""),
             ("secondfactortype", factor),
             ("toomanysessions", yn(user.get("too_many_sessions")))]
    return xml_reply("<LoginInfo>" + "".join("<%s>%s</%s>" % (k, escape(v), k) for k, v in parts)
                     + "</LoginInfo>")


def send_code(username, user):
    code = "%06d" % secrets.randbelow(1000000)
    user["pending_code"] = {"code": code, "attempts": 0,
                            "expires": (now() + CODE_LIFETIME).isoformat()}
    with open(ARGS.outbox, "a", encoding="utf-8") as f:
        f.write("%s %s\n" % (username, code))


# ---------------------------------------------------------------- replies

def xml_reply(text):
    return 200, "text/xml; charset=utf-8", text


def text_reply(text):
    return 200, "text/plain; charset=utf-8", text


def html_page(title, inner, status=200):
    return status, "text/html; charset=utf-8", \
        "<html><head><title>%s</title></head><body>%s</body></html>" % (html.escape(title), inner)


def hidden(name, value):
    return '<input type="hidden" id="%s" name="%s" value="%s">' % (name, name, html.escape(value, quote=True))


def moe_script(object_id, title, publish_status=1):
    info = base64.b64encode(title.encode("utf-8")).decode("ascii")
    return ('<script id="NorroroMOEEnhancement">var NorroroMOEParentObjectId=%d;'
            "var NorroroMOEPublishStatus=%d;var NorroroMOEItemInfo='%s';</script>"
            % (int(object_id), publish_status, info))


CLOSE_SCRIPT = "<script>window.close();</script>"


def finish(req, title, inner):
    """A page that ends a launched window: marks its rxid complete with the page's content."""
    rxid = req.q.get("rxid")
    if rxid:
        LAUNCH.setdefault(rxid, {"post": None, "body": None})["body"] = inner
    return html_page(title, inner)


def sign_in_needed(req):
    return finish(req, "Sign in", "<p>Your Norroro session has ended. Please sign in again.</p>")


# ---------------------------------------------------------------- authentication

def account_refusal(req, user):
    """What a login and a username check both answer before the password counts, or None."""
    if zone_mismatch(req, user):
        return login_info("ZoneSwitchRequest", user)
    if user.get("locked"):
        return login_info("AccountLocked", user)
    if user.get("sso"):
        return login_info("SingleSignOnRequired", user)
    return None


def h_login(req):
    name = req.field("username")
    user = get_user(name)
    if user is None:
        return login_info("LoginNotValid")
    refusal = account_refusal(req, user)
    if refusal:
        return refusal
    ok = password_ok(user, req.field("password"))
    save()
    if not ok:
        return login_info("AccountLocked" if user.get("locked") else "LoginNotValid", user)
    if user.get("password_expired"):
        return login_info("PasswordChangeRequired", user)
    if user.get("module_off"):
        return login_info("ModuleNotLoaded", user)
    if user.get("second_factor"):
        send_code(name.lower(), user)
        save()
        return login_info("OnetimePasswordWasEmailed" if user["second_factor"] == "email"
                          else "SecondFactorAuthentication", user)
    req.set_cookie = new_session(name)
    save()
    return login_info("Ok", user)


def h_login_second_factor(req):
    name = req.field("username")
    user = get_user(name)
    if user is None:
        return login_info("LoginNotValid")
    if user.get("locked"):
        return login_info("AccountLocked", user)
    ok = password_ok(user, req.field("password"))
    if not ok:
        save()
        return login_info("AccountLocked" if user.get("locked") else "LoginNotValid", user)
    if user.get("password_expired"):
        save()
        return login_info("PasswordChangeRequired", user)
    pending = user.get("pending_code")
    if not pending or pending["expires"] < now().isoformat():
        user.pop("pending_code", None)
        save()
        return login_info("SecondFactorAuthentication", user)
    if req.field("secondfactor").strip() != pending["code"]:
        pending["attempts"] += 1
        if pending["attempts"] >= MAX_CODE_ATTEMPTS:
            user.pop("pending_code", None)
        save()
        return login_info("SecondFactorAuthentication", user)
    user.pop("pending_code", None)
    req.set_cookie = new_session(name)
    save()
    return login_info("Ok", user)


def h_check_user_name(req):
    user = get_user(req.field("username"))
    if user is None:
        return login_info("LoginNotValid")
    if user.get("zone_out_of_sync"):
        return html_page("Not found", "<p>Not found</p>", 404)
    return account_refusal(req, user) or login_info("UserNameIsValid", user)


def h_session_status(req):
    active = session_user(req, cookie_only=True) is not None
    return xml_reply("<SessionStatus><active>%s</active></SessionStatus>" % yn(active))


def h_initialize_extension(req):
    name = session_user(req, cookie_only=True)
    if name is None:
        return login_info("LoginNotValid")
    return login_info("Ok", get_user(name))


def h_prelogin(req):
    name = req.field("username")
    user = get_user(name)
    value = "N"
    if user is not None and user.get("locked"):
        value = "L"
    elif user is not None:
        current = session_user(req)
        if current == name.lower():
            value = "Y"
            req.set_cookie = req.cookies.get(SESSION_COOKIE) or req.field(SESSION_COOKIE)
        elif not user.get("sso") and not user.get("second_factor") \
                and password_ok(user, req.field("password")):
            value = "Y"
            req.set_cookie = new_session(name)
        elif user.get("locked"):
            value = "L"
        save()
    return html_page("Norroro", '<form><input type=hidden name="validlogin" value="%s" ID="Hidden1"></form>'
                     % value)


def h_oidc_launch(req):
    """Single sign-on: the identity provider's sign-in form, then the cookies page."""
    domain = req.field("domain").lower()
    return_url = req.field("returnurl") or "/Mvc/Framework/OpenIDConnect.mvc/NorroroCookies"
    if req.method == "POST":
        name = req.field("username")
        user = get_user(name)
        if user and user.get("sso") and not user.get("locked") and name.lower().endswith("@" + domain) \
                and password_ok(user, req.field("password")):
            req.set_cookie = new_session(name)
            save()
            raise Redirect(return_url)
        save()
        raise Redirect("/Mvc/Framework/OpenIDConnect.mvc/Error")
    form = ('<form method="post"><input name="domain" type="hidden" value="%s">'
            '<input name="returnUrl" type="hidden" value="%s">'
            '<input name="username"> <input name="password" type="password">'
            '<input type="submit" value="Sign in"></form>'
            % (html.escape(domain, quote=True), html.escape(return_url, quote=True)))
    return html_page("Sign in to " + domain, form)


def h_oidc_cookies(req):
    name = session_user(req, cookie_only=True)
    if name is None:
        raise Redirect("/Mvc/Framework/OpenIDConnect.mvc/Error")
    return html_page("Signed in", '<input type="hidden" name="%s" value="%s">'
                     % (SESSION_COOKIE, req.cookies[SESSION_COOKIE]))


def h_oidc_error(req):
    return html_page("Sign-in failed", "<p>Single sign-on failed.</p>")


# ---------------------------------------------------------------- launch connector

def dispatch_target(req, target_url, fields, sid):
    """Replays stored post data to the target page, as the launched browser would post it."""
    parts = urlsplit(target_url)
    inner = Request("POST", parts.path, parse_query(parts.query), dict(fields or {}),
                    {SESSION_COOKIE: sid} if sid else {}, req.host)
    handler = ROUTES.get(parts.path.lower())
    if handler is None:
        return html_page("Not found", "<p>Not found</p>", 404)
    reply = handler(inner)
    req.set_cookie = inner.set_cookie or sid
    return reply


def h_launch_connector(req):
    rxid = req.q.get("rxid", "")
    if req.q.get("start") == "1":
        LAUNCH[rxid] = {"post": (LAUNCH.get(rxid) or {}).get("post"), "body": None}
        return html_page("Launch", "<p>started %s</p>" % html.escape(rxid))
    if req.q.get("posting") == "1":
        LAUNCH.setdefault(rxid, {"post": None, "body": None})["post"] = dict(req.form)
        return html_page("Launch", "<p>posted %s</p>" % html.escape(rxid))
    if req.q.get("cleanup") == "1":
        ended = len(LAUNCH)
        LAUNCH.clear()
        return html_page("Launch", "<p>ended %d</p>" % ended)
    target = req.q.get("rx")
    if not target:
        return html_page("Launch", "<p>Nothing to launch.</p>", 400)
    stored = (LAUNCH.get(rxid) or {}).get("post") or {}
    # The session comes as a query field (CookiesHeader), a stored form field, or a cookie.
    sid = req.q.get(SESSION_COOKIE.lower()) or stored.get(SESSION_COOKIE.lower()) \
        or req.cookies.get(SESSION_COOKIE)
    if sid not in DATA["sessions"]:
        sid = None
        user = get_user(stored.get("username"))
        if user and not user.get("locked") and not user.get("sso") and not user.get("second_factor") \
                and password_ok(user, stored.get("password", "")):
            sid = new_session(stored["username"])
        save()
    req.set_cookie = sid
    if req.q.get("rxp") == "1":
        return dispatch_target(req, target, stored, sid)
    raise Redirect(target)


def h_launch_status(req):
    entry = LAUNCH.get(req.q.get("rxid", ""))
    done = entry is not None and entry.get("body") is not None
    inner = hidden("amIComplete", "true" if done else "false") + (entry["body"] if done else "")
    return html_page("Status", inner)


# ---------------------------------------------------------------- gets

def query_user(req):
    """The user a get is for: its username, which must match the session when there is one."""
    name = req.q.get("username", "").lower()
    current = session_user(req, cookie_only=True)
    if get_user(name) is None or (current and current != name):
        return None
    return name


def h_get_contacts(req):
    name = query_user(req)
    if name is None:
        return 403, "text/plain; charset=utf-8", "Unknown user"
    user = get_user(name)
    reset = req.q.get("reset", "").upper() == "TRUE"
    owner_only = req.q.get("accountowneronly", "").upper() == "TRUE" or user.get("account_owner_only")
    seen = 0 if reset else user.get("contacts_seen_rev", 0)
    rows = [c for c in DATA["contacts"]
            if c.get("rev", 0) > seen and not (reset and c.get("deleted"))
            and (not owner_only or c.get("owner") == name)]
    user["contacts_seen_rev"] = DATA["rev"]
    save()
    if not rows:
        return text_reply("NOREC")
    fields = ("firstname", "lastname", "email", "company", "title", "phone", "mobile")
    body = "".join("<contact><norroroid>%d</norroroid>%s<deleted>%d</deleted></contact>"
                   % (c["id"], "".join("<%s>%s</%s>" % (f, escape(c.get(f, "")), f) for f in fields),
                      1 if c.get("deleted") else 0) for c in rows)
    return xml_reply('<?xml version="1.0" encoding="utf-8"?><AIFODATA>' + body + "</AIFODATA>")


def h_get_calendar(req):
    name = query_user(req)
    if name is None:
        return 403, "text/plain; charset=utf-8", "Unknown user"
    if req.q.get("getactions", "").lower() == "true":
        if not DATA["action_types"]:
            return xml_reply("<AIFODATA />")
        return xml_reply("<AIFODATA>" + "".join(
            "<actiontypes><name>%s</name><objectid>%d</objectid></actiontypes>"
            % (escape(a["name"]), a["id"]) for a in DATA["action_types"]) + "</AIFODATA>")
    modules = get_user(name).get("modules", {})
    wanted = set()
    if req.q.get("getappointments", "").lower() == "true":
        wanted.add("Appointment")
    if req.q.get("getservicecalls", "").lower() == "true" and modules.get("techsched"):
        wanted.add("ServiceCall")
    if req.q.get("gettodos", "").lower() == "true" and modules.get("todo"):
        wanted.add("ToDo")
    first, last = req.q.get("startdate", "0000-00-00"), req.q.get("enddate", "9999-99-99")
    rows = [i for i in DATA["calendar"]
            if i.get("owner") == name and i.get("type") in wanted and not i.get("entryid")
            and i["start"][:10] <= last and i["end"][:10] >= first]
    if not rows:
        return xml_reply("<AIFODATA />")
    rows.sort(key=lambda i: i["start"])
    fields = ("subject", "start", "end", "location", "body")
    return xml_reply("<AIFODATA>" + "".join(
        "<item><norroroid>%d</norroroid><type>%s</type>%s</item>"
        % (i["id"], i["type"], "".join("<%s>%s</%s>" % (f, escape(i.get(f, "")), f) for f in fields))
        for i in rows) + "</AIFODATA>")


# ---------------------------------------------------------------- sends from Outlook

def parse_xml(text):
    """Posted XML; a declaration (which may name utf-16 when .NET wrote it) is dropped."""
    return ET.fromstring(re.sub(r"^\s*<\?xml[^>]*\?>", "", text or ""))


def child_text(element, name):
    child = element.find(name)
    return child.text.strip() if child is not None and child.text else ""


def normalize_time(value):
    """Outlook's date-times in whatever form they come -> yyyy-MM-ddTHH:mm:ss when understood."""
    value = (value or "").strip()
    for fmt in ("%Y-%m-%dT%H:%M:%S", "%Y-%m-%d %H:%M:%S", "%Y-%m-%dT%H:%M", "%m/%d/%Y %I:%M:%S %p",
                "%m/%d/%Y %H:%M:%S", "%d/%m/%Y %H:%M:%S", "%Y-%m-%d"):
        try:
            return datetime.datetime.strptime(value, fmt).isoformat()
        except ValueError:
            pass
    try:
        return datetime.datetime.fromisoformat(value).replace(tzinfo=None, microsecond=0).isoformat()
    except ValueError:
        return value


def h_ol_add_contact(req):
    name = page_user(req)
    if name is None:
        return sign_in_needed(req)
    root = parse_xml(req.field("passxml"))
    fields = ("firstname", "lastname", "email", "company", "title", "phone", "mobile")
    replies = []
    for element in root.iter("contact"):
        entryid = child_text(element, "entryid")
        kind, contact = find_by_id(child_text(element, "norroroid")) if child_text(element, "norroroid") else (None, None)
        if kind != "contacts" or contact.get("deleted"):
            contact = next((c for c in DATA["contacts"] if entryid and c.get("entryid") == entryid
                            and c.get("owner") == name and not c.get("deleted")), None)
        if contact is None:
            contact = {"id": new_id(), "owner": name}
            DATA["contacts"].append(contact)
        for f in fields:
            if element.find(f) is not None or f not in contact:
                contact[f] = child_text(element, f)
        contact["entryid"] = entryid
        contact["deleted"] = False
        contact["rev"] = bump_rev()
        replies.append("<contact><entryid>%s</entryid><norroroid>%d</norroroid></contact>"
                       % (escape(entryid), contact["id"]))
    save()
    reply = "<contacts>" + "".join(replies) + "</contacts>"
    return finish(req, "Contacts sent", "<p>%d contact(s) saved.</p>" % len(replies)
                  + hidden("contactxml", reply) + CLOSE_SCRIPT)


def h_ol_add_calendar(req):
    name = page_user(req)
    if name is None:
        return sign_in_needed(req)
    root = parse_xml(req.field("xml"))
    replies = {"Appointment": [], "ToDo": []}
    for element in root.iter("appointment"):
        kind = "ToDo" if child_text(element, "itemtype") == "1" else "Appointment"
        entryid = child_text(element, "entryid")
        start = normalize_time(child_text(element, "start"))
        item = next((i for i in DATA["calendar"] if entryid and i.get("entryid") == entryid
                     and i.get("start") == start and i.get("owner") == name), None)
        if item is None:
            item = {"id": new_id(), "owner": name, "entryid": entryid}
            DATA["calendar"].append(item)
        item.update({"type": kind, "subject": child_text(element, "subject"), "start": start,
                     "end": normalize_time(child_text(element, "end")) or start,
                     "location": child_text(element, "location"), "body": child_text(element, "body"),
                     "actiontypeid": child_text(element, "actiontypeid") or "-1"})
        replies[kind].append("<appointment><entryid>%s</entryid><norroroid>%d</norroroid></appointment>"
                             % (escape(entryid), item["id"]))
    save()
    inner = "<p>%d item(s) saved.</p>" % sum(len(r) for r in replies.values())
    if replies["ToDo"]:
        inner += hidden("todoxml", "<appointments>" + "".join(replies["ToDo"]) + "</appointments>")
    if replies["Appointment"]:
        inner += hidden("xml", "<appointments>" + "".join(replies["Appointment"]) + "</appointments>")
    return finish(req, "Calendar sent", inner + CLOSE_SCRIPT)


# ---------------------------------------------------------------- pages that make items

def mail_fields(req):
    return {"sender": req.field("sender"), "received": req.field("received"),
            "email": req.field("emadd"), "has_attachment": req.field("hasattachment").lower() == "true"}


def made(req, title, object_id, heading):
    inner = ("<h1>%s</h1><p>%s</p>" % (html.escape(heading), html.escape(title))
             + moe_script(object_id, title) + CLOSE_SCRIPT)
    return finish(req, heading, inner)


def calendar_page(kind, default_subject):
    def handler(req):
        name = page_user(req)
        if name is None:
            return sign_in_needed(req)
        start = normalize_time(req.field("start")) if req.field("start") else \
            (now().replace(minute=0, second=0) + datetime.timedelta(hours=1)).isoformat()
        end = normalize_time(req.field("end")) if req.field("end") else \
            (datetime.datetime.fromisoformat(start) + datetime.timedelta(hours=1)).isoformat()
        item = {"id": new_id(), "owner": name, "type": kind, "entryid": "",
                "subject": req.field("subject") or default_subject, "start": start, "end": end,
                "location": req.field("location"), "body": req.field("body"), "actiontypeid": "-1"}
        DATA["calendar"].append(item)
        save()
        return made(req, item["subject"], item["id"], default_subject + " saved")
    return handler


def h_add_contact(req):
    name = page_user(req)
    if name is None:
        return sign_in_needed(req)
    contact = {"id": new_id(), "owner": name, "entryid": "", "deleted": False,
               "firstname": req.field("firstname") or req.field("sender") or "New",
               "lastname": req.field("lastname") or ("" if req.field("sender") else "Contact"),
               "email": req.field("email") or req.field("emadd"), "company": req.field("company"),
               "title": req.field("title"), "phone": req.field("phone"), "mobile": req.field("mobile")}
    contact["rev"] = bump_rev()
    DATA["contacts"].append(contact)
    save()
    return made(req, (contact["firstname"] + " " + contact["lastname"]).strip(), contact["id"], "Contact saved")


def add_note(name, kind, req, **links):
    note = {"id": new_id(), "owner": name, "kind": kind, "title": req.field("subject") or "Note",
            "body": req.field("body"), "created": now().isoformat()}
    note.update(mail_fields(req))
    note.update(links)
    DATA["notes"].append(note)
    return note


def h_add_contact_note(req):
    """Contact notes: one note for each address in Emadd (linked to the contacts that have it),
    or one note when no address comes."""
    name = page_user(req)
    if name is None:
        return sign_in_needed(req)
    addresses = [a.strip() for a in re.split(r"[|;]", req.field("emadd")) if a.strip()]
    notes = [add_note(name, "ContactNote", req, email=a,
                      contact_ids=[c["id"] for c in contacts_with_email(a)]) for a in dict.fromkeys(addresses)]
    if not notes:
        notes = [add_note(name, "ContactNote", req, contact_ids=[])]
    save()
    return made(req, notes[0]["title"], notes[0]["id"], "Contact note saved")


def h_ticket_new(req):
    name = page_user(req)
    if name is None:
        return sign_in_needed(req)
    contacts = contacts_with_email(req.field("emadd"))
    number = "T%s.%04d" % (now().strftime("%Y%m%d"), len(DATA["tickets"]) + 1)
    ticket = {"id": new_id(), "number": number, "owner": name,
              "title": req.field("subject") or "New ticket", "description": req.field("body"),
              "contact_id": contacts[0]["id"] if contacts else None, "created": now().isoformat()}
    ticket.update(mail_fields(req))
    DATA["tickets"].append(ticket)
    save()
    return made(req, ticket["title"], ticket["id"], "Ticket " + number + " saved")


def h_ticket_note(req):
    name = page_user(req)
    if name is None:
        return sign_in_needed(req)
    wanted = req.field("ticket").strip().lower()
    ticket = next((t for t in DATA["tickets"] if wanted and wanted in (t["number"].lower(), str(t["id"]))), None)
    if ticket is None:
        return finish(req, "Ticket note", "<p>No ticket numbered '%s' was found.</p>"
                      % html.escape(req.field("ticket")))
    note = add_note(name, "TicketNote", req, ticket_id=ticket["id"])
    save()
    return made(req, note["title"], note["id"], "Ticket note saved on " + ticket["number"])


def note_page(kind, heading):
    def handler(req):
        name = page_user(req)
        if name is None:
            return sign_in_needed(req)
        note = add_note(name, kind, req)
        save()
        return made(req, note["title"], note["id"], heading)
    return handler


def h_send_to_norroro(req):
    name = page_user(req)
    if name is None:
        return html_page("Send to Norroro", hidden("amIComplete", "false"))
    failed, multiple = [], []
    for address in dict.fromkeys(a.strip() for a in re.split(r"[|;]", req.field("emadd")) if a.strip()):
        matches = contacts_with_email(address)
        if not matches:
            failed.append(address)
        elif len(matches) > 1:
            multiple.append(address)
        else:
            add_note(name, "ContactNote", req, email=address, contact_ids=[matches[0]["id"]])
    save()
    return html_page("Send to Norroro", hidden("amIComplete", "true")
                     + hidden("multiResultEmails", "|".join(multiple)) + hidden("failedEmails", "|".join(failed)))


# ---------------------------------------------------------------- upload

def parse_multipart(body, content_type):
    """Fields and files of a multipart body. The add-in's file header reads
    name="f.pdf"filename="f.pdf" (no separator), so the header is read with regexes."""
    m = re.search(r"boundary=\"?([^\";]+)\"?", content_type or "")
    if not m:
        raise ValueError("no multipart boundary")
    fields, files = {}, []
    for part in body.split(b"--" + m.group(1).encode("latin-1"))[1:]:
        if part.startswith(b"--"):
            break
        part = part[2:] if part.startswith(b"\r\n") else part
        head, _, content = part.partition(b"\r\n\r\n")
        if content.endswith(b"\r\n"):
            content = content[:-2]
        head = head.decode("utf-8", "replace")
        name = re.search(r'\bname="([^"]*)"', head)
        filename = re.search(r'filename="([^"]*)"', head)
        if filename:
            files.append((os.path.basename(filename.group(1).replace("\\", "/")), content))
        elif name:
            fields[name.group(1).lower()] = content.decode("utf-8", "replace")
    return fields, files


DESTINATIONS = {"ticket": ("tickets", None), "ticketnote": ("notes", "TicketNote"),
                "projectnote": ("notes", "ProjectNote"), "tasknote": ("notes", "TaskNote"),
                "contactnote": ("notes", "ContactNote")}


def upload_reply(ok, message=""):
    inner = '<input name="SuccessFlag" id="SuccessFlag" type="hidden" value="%s" />' % ("true" if ok else "false")
    if message:
        inner += '<input name="ErrorMessage" id="ErrorMessage" type="hidden" value="%s" />' \
                 % escape(message, {'"': "&quot;"})
    return html_page("Upload", inner)


def h_upload(req):
    name = session_user(req, cookie_only=True)
    if name is None:
        return upload_reply(False, "Your session is not valid.")
    fields, files = parse_multipart(req.body, req.headers.get("Content-Type"))
    parent_id = fields.get("parentobjectid", "")
    kind, parent = find_by_id(parent_id)
    if parent is None:
        return upload_reply(False, "No item with id '%s' to attach the file to." % parent_id)
    expected = DESTINATIONS.get(fields.get("destinationtype", "").lower())
    if expected and (kind != expected[0] or (expected[1] and parent.get("kind") != expected[1])):
        return upload_reply(False, "Item %s is not a %s." % (parent_id, fields["destinationtype"]))
    if not files:
        return upload_reply(False, "No file was posted.")
    os.makedirs(attachments_dir(), exist_ok=True)
    for filename, content in files:
        if len(content) > MAX_UPLOAD:
            return upload_reply(False, "The file %s is too large." % filename)
        attachment = {"id": new_id(), "parent_id": parent["id"], "name": filename, "size": len(content),
                      "destination_type": fields.get("destinationtype", ""),
                      "publish_status": fields.get("publishstatus", ""),
                      "zipped": fields.get("zipped", "").lower() == "true", "owner": name}
        attachment["file"] = "%d_%s" % (attachment["id"], filename)
        with open(os.path.join(attachments_dir(), attachment["file"]), "wb") as f:
            f.write(content)
        DATA["attachments"].append(attachment)
    save()
    return upload_reply(True)


# ---------------------------------------------------------------- plain pages

def view_page(kind, id_fields, heading):
    """Ticket.aspx, TicketNote.aspx, JournalPop.aspx: show one stored item (id in the query)."""
    def handler(req):
        if session_user(req) is None:
            return html_page("Norroro", "<p>Please sign in to Norroro.</p>")
        object_id = next((req.field(f) for f in id_fields if req.field(f)), "")
        found_kind, obj = find_by_id(object_id)
        if obj is None or found_kind != kind:
            return html_page(heading, "<p>No such item.</p>", 404)
        title = obj.get("title") or obj.get("subject") or ""
        text = obj.get("description") or obj.get("body") or ""
        return html_page(heading, "<h1>%s</h1><p>%s</p>" % (html.escape(title), html.escape(text))
                         + moe_script(obj["id"], title))
    return handler


def h_home(req):
    name = session_user(req)
    if name is None:
        return html_page("Norroro", "<p>Please sign in to Norroro.</p>")
    DATA["home_visits"].append({"user": name, "time": now().isoformat(), "method": req.method})
    save()
    return html_page("Norroro Home", "<h1>Welcome, %s</h1>" % html.escape(name))


def h_online(req):
    return html_page("Norroro Online", "<h1>Norroro Online</h1><p>Help and news for Norroro users.</p>")


def h_error(req):
    error_id = req.path[len(ERROR_PATH):]
    return html_page("Error", "<p>An error occurred. Error ID: %s</p>" % html.escape(error_id))


ROUTES = {
    "/mvc/framework/authentication.mvc/login": h_login,
    "/mvc/framework/authentication.mvc/loginsecondfactor": h_login_second_factor,
    "/mvc/framework/authentication.mvc/checkusername": h_check_user_name,
    "/mvc/framework/authentication.mvc/sessionstatus": h_session_status,
    "/mvc/framework/authentication.mvc/initializemicrosoftoutlookextension": h_initialize_extension,
    "/mvc/framework/openidconnect.mvc/launch": h_oidc_launch,
    "/mvc/framework/openidconnect.mvc/norrorocookies": h_oidc_cookies,
    "/mvc/framework/openidconnect.mvc/error": h_oidc_error,
    "/outlook/prelogin.aspx": h_prelogin,
    "/outlook/launchconnector.aspx": h_launch_connector,
    "/outlook/launchstatus.aspx": h_launch_status,
    "/outlook/getcontacts.aspx": h_get_contacts,
    "/outlook/getcalendar.aspx": h_get_calendar,
    "/outlook/oladdcontact.aspx": h_ol_add_contact,
    "/outlook/oladdcalendar.aspx": h_ol_add_calendar,
    "/outlook/sendtonorroro.aspx": h_send_to_norroro,
    "/outlook/uploadattachment.aspx": h_upload,
    "/calendar/addappointment.aspx": calendar_page("Appointment", "Appointment"),
    "/calendar/addtodo.aspx": calendar_page("ToDo", "To-do"),
    "/calendar/addservicecall.aspx": calendar_page("ServiceCall", "Service call"),
    "/contacts/addcontact.aspx": h_add_contact,
    "/contacts/addcontactnote.aspx": h_add_contact_note,
    "/contacts/addcontactnotefromemail.aspx": h_add_contact_note,
    "/servicedesk/ticketnew.aspx": h_ticket_new,
    "/servicedesk/addticket.aspx": h_ticket_new,
    "/servicedesk/addticketnotefromemail.aspx": h_ticket_note,
    "/projects/addprojectnotefromemail.aspx": note_page("ProjectNote", "Project note saved"),
    "/projects/addtasknotefromemail.aspx": note_page("TaskNote", "Task note saved"),
    "/servicedesk/ticket.aspx": view_page("tickets", ("ticketid", "id"), "Ticket"),
    "/servicedesk/ticketnote.aspx": view_page("notes", ("noteid", "id"), "Ticket note"),
    "/journal/journalpop.aspx": view_page("notes", ("noteid", "journalid", "id"), "Note"),
    "/home/home.aspx": h_home,
    "/online.aspx": h_online,
}


# ---------------------------------------------------------------- HTTP plumbing

def host_name(header):
    """The Host header without its port: 'localhost:443' -> 'localhost', '[::1]:443' -> '::1'."""
    header = (header or "").strip().lower()
    if header.startswith("["):
        return header[1:header.find("]")]
    return header.split(":")[0]


def parse_query(text, encoding="utf-8"):
    pairs = parse_qs(text or "", keep_blank_values=True, encoding=encoding)
    return {k.lower(): v[0] for k, v in pairs.items()}


class Handler(BaseHTTPRequestHandler):
    server_version = "NorroroStandIn/1.0"

    def setup(self):
        self.request.settimeout(60)
        self.request.do_handshake()
        super().setup()

    def do_GET(self):
        self.handle_any("GET")

    def do_POST(self):
        self.handle_any("POST")

    def handle_any(self, method):
        parts = urlsplit(self.path)
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)) if method == "POST" else b""
        ctype = self.headers.get("Content-Type") or ""
        form = parse_query(body.decode("utf-8", "replace")) if "x-www-form-urlencoded" in ctype else {}
        cookies = {}
        for piece in (self.headers.get("Cookie") or "").split(";"):
            if "=" in piece:
                k, v = piece.split("=", 1)
                cookies[k.strip()] = v.strip()
        req = Request(method, parts.path, parse_query(parts.query), form, cookies,
                      host_name(self.headers.get("Host")),
                      {"Content-Type": ctype}, body)
        headers = []
        try:
            with LOCK:
                handler = ROUTES.get(parts.path.lower())
                if handler is None and parts.path.lower().startswith(ERROR_PATH.lower()):
                    handler = h_error
                if handler is None:
                    status, ctype, text = html_page("Not found", "<p>Not found</p>", 404)
                else:
                    status, ctype, text = handler(req)
        except Redirect as r:
            status, ctype, text = 302, "text/html; charset=utf-8", ""
            headers.append(("Location", r.location))
        except Exception:
            traceback.print_exc()
            with LOCK:
                error_id = new_id()
                DATA["errors"].append({"id": error_id, "path": parts.path, "time": now().isoformat(),
                                       "error": traceback.format_exc().strip().splitlines()[-1]})
                save()
            status, ctype, text = 302, "text/html; charset=utf-8", ""
            headers.append(("Location", ERROR_PATH + str(error_id)))
        if req.set_cookie:
            headers.append(("Set-Cookie", "%s=%s; path=/; secure; HttpOnly" % (SESSION_COOKIE, req.set_cookie)))
        payload = text.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(payload)))
        self.send_header("Cache-Control", "no-cache")
        for k, v in headers:
            self.send_header(k, v)
        self.end_headers()
        self.wfile.write(payload)

    def log_request(self, code="-", size="-"):
        sys.stderr.write("%s %s %s\n" % (self.command, urlsplit(self.path).path, code))

    def log_message(self, fmt, *args):
        sys.stderr.write("norroro: " + (fmt % args) + "\n")


class Server(ThreadingHTTPServer):
    daemon_threads = True

    def handle_error(self, request, client_address):
        sys.stderr.write("norroro: connection from %s failed: %s\n" % (client_address[0], sys.exc_info()[1]))


def main():
    global ARGS, DATA
    parser = argparse.ArgumentParser(description="Norroro service stand-in (HTTPS).")
    parser.add_argument("--host", default="127.0.0.1")
    parser.add_argument("--port", type=int, default=443)
    parser.add_argument("--cert", required=True, help="PEM certificate")
    parser.add_argument("--key", required=True, help="PEM private key")
    parser.add_argument("--data", required=True, help="JSON data file, read at start and written back")
    parser.add_argument("--outbox", help="second-factor codes go here (default: norroro_outbox.txt beside the data)")
    ARGS = parser.parse_args()
    if not ARGS.outbox:
        ARGS.outbox = os.path.join(os.path.dirname(os.path.abspath(ARGS.data)), "norroro_outbox.txt")
    DATA = load_data(ARGS.data)
    save()
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(ARGS.cert, ARGS.key)
    server = Server((ARGS.host, ARGS.port), Handler)
    server.socket = context.wrap_socket(server.socket, server_side=True, do_handshake_on_connect=False)
    sys.stderr.write("norroro: listening on https://%s:%d data=%s outbox=%s\n"
                     % (ARGS.host, ARGS.port, ARGS.data, ARGS.outbox))
    sys.stderr.flush()
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass
    finally:
        server.server_close()


if __name__ == "__main__":
    main()
