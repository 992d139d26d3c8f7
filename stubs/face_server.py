#!/usr/bin/env python3
"""Stand-in for the face recognition / eKYC REST server that TFaceAuthProxy forwards to (RESTURL).

Not the real server: it keeps profile pictures, registered users and eKYC sessions in memory and
computes each answer from the request and from what earlier requests stored.
Usage: python3 face_server.py [port]   (listens on 127.0.0.1, port 5080 by default)
"""
import difflib
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

profile_pics = {}
users = {}
sessions = {}


def add_or_update_profile_pic(body):
    status = 'updated' if body.get('lanId') in profile_pics else 'added'
    profile_pics[body.get('lanId')] = body.get('profilePic')
    return 200, {'lanId': body.get('lanId'), 'status': status}


def delete_profile_pic(body):
    return 200, {'lanId': body.get('lanId'), 'deleted': profile_pics.pop(body.get('lanId'), None) is not None}


def register_data_with_face(body):
    users[body.get('userName')] = body
    return 200, {'userName': body.get('userName'), 'registered': True,
                 'name': '%s %s' % (body.get('firstName'), body.get('lastName'))}


def verify_face_images(body):
    snap, pp = body.get('snapdata') or '', body.get('ppdata') or ''
    if not snap or not pp:
        return 400, {'error': 'snapdata and ppdata are required'}
    percentage = difflib.SequenceMatcher(None, snap, pp).ratio() * 100
    return 200, {'face_found_in_image': True, 'face_authenticated_percentage': '%.2f' % percentage}


def verify_face_auth_with_encoding(body):
    stored = profile_pics.get(body.get('lanId'))
    return 200, {'face_found_in_image': bool(body.get('snapEncodedData')),
                 'face_authenticated_percentage': '100' if stored else '0'}


def initiate_ekyc_request(body):
    sessions[body.get('sessionId')] = {k: body.get(k) for k in ('aadharImagePath', 'agentId', 'dateTime')}
    return 200, {'sessionId': body.get('sessionId'), 'status': 'initiated'}


def validate_face_images(body):
    if body.get('sessionId') not in sessions:
        return 404, {'error': 'unknown sessionId %s' % body.get('sessionId')}
    name = body.get('fileName') or ''
    return 200, {'sessionId': body.get('sessionId'), 'fileName': name, 'exists': os.path.isfile(name)}


def get_ocr_data_from_image(body):
    session = sessions.get(body.get('sessionId'))
    if session is None:
        return 404, {'error': 'unknown sessionId %s' % body.get('sessionId')}
    try:
        with open(session['aadharImagePath'], encoding='utf-8') as image:
            lines = [line.split(':', 1) for line in image if ':' in line]
    except (OSError, TypeError) as error:
        return 404, {'error': str(error)}
    return 200, {name.strip(): value.strip() for name, value in lines}


ENDPOINTS = {
    '/AddOrUpdateProfilePic': add_or_update_profile_pic,
    '/DeleteProfilePic': delete_profile_pic,
    '/RegisterDataWithFace': register_data_with_face,
    '/VerifyFaceImages': verify_face_images,
    '/VerifyFaceAuthWithEncoding': verify_face_auth_with_encoding,
    '/InitiateEKYCRequest': initiate_ekyc_request,
    '/ValidateFaceImages': validate_face_images,
    '/GetOCRDataFromImage': get_ocr_data_from_image,
}


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        handler = ENDPOINTS.get(self.path)
        if handler is None:
            status, answer = 404, {'error': 'no endpoint %s' % self.path}
        else:
            try:
                body = json.loads(self.rfile.read(int(self.headers.get('Content-Length') or 0)) or b'{}')
                status, answer = handler(body)
            except ValueError as error:
                status, answer = 400, {'error': 'bad JSON: %s' % error}
        data = json.dumps(answer).encode('utf-8')
        self.send_response(status)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == '__main__':
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 5080
    ThreadingHTTPServer(('127.0.0.1', port), Handler).serve_forever()
