# Local FTP server for the connector tests: one account, plain FTP and explicit TLS on one port.
import sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import TLS_FTPHandler
from pyftpdlib.servers import FTPServer

port, home, certificate = int(sys.argv[1]), sys.argv[2], sys.argv[3]
class Handler(TLS_FTPHandler):
    # No MLSD: its unix.mode fact comes out as "0o755" here, which no client reads; LIST gives the modes.
    proto_cmds = {k: v for k, v in TLS_FTPHandler.proto_cmds.items() if k not in ("MLSD", "MLST")}


authorizer = DummyAuthorizer()
authorizer.add_user("steed", "secret", home, perm="elradfmwMT")
handler = Handler
handler.certfile = certificate
handler.authorizer = authorizer
handler.passive_ports = range(30000, 30100)
handler.masquerade_address = "127.0.0.1"
FTPServer(("127.0.0.1", port), handler).serve_forever()
