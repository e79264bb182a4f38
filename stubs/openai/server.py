#!/usr/bin/env python3
"""Stand-in for the OpenAI chat-completions service, a remote model that can't be had here.

Serves POST <endpoint>/chat/completions on 127.0.0.1 (the port is the first argument, 0 for any
free one; it prints "listening on PORT"). It answers the slot_assignment request GenerateMappingStep
makes with the strict JSON it asks for: "reasoning" and "slots", exactly as many as the schema's
minItems. The slots are worked out from the request itself: the parameter indexes the prompt lists,
in order, repeated from the first until every slot holds one, as the prompt asks when there are
fewer parameters than knobs (two parameters on a 2x2 grid: [0, 1, 0, 1]).
"""
import itertools
import json
import re
import sys
import time
from http.server import BaseHTTPRequestHandler, HTTPServer

PARAMETER_LINE = re.compile(r"^\s+(-?\d+): ")


def text_of(message):
    content = message.get("content")
    if isinstance(content, list):
        return "\n".join(part.get("text", "") for part in content)
    return content or ""


def slots_for(request):
    count = request["response_format"]["json_schema"]["schema"]["properties"]["slots"]["minItems"]
    lines = "\n".join(text_of(m) for m in request["messages"]).splitlines()
    start = next(i for i, line in enumerate(lines) if line.startswith("Available parameters"))
    indexes = []
    for line in lines[start + 1:]:
        match = PARAMETER_LINE.match(line)
        if not match:
            break
        indexes.append(int(match.group(1)))
    return list(itertools.islice(itertools.cycle(indexes), count))


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        if not self.path.endswith("/chat/completions"):
            self.send_error(404)
            return
        request = json.loads(self.rfile.read(int(self.headers["Content-Length"])))
        try:
            slots = slots_for(request)
        except (KeyError, StopIteration, TypeError) as error:
            self.send_error(400, f"not a slot_assignment request: {error!r}")
            return
        answer = {"reasoning": "The listed parameters in their order.", "slots": slots}
        body = json.dumps({
            "id": f"chatcmpl-{time.time_ns()}",
            "object": "chat.completion",
            "created": int(time.time()),
            "model": request.get("model", ""),
            "choices": [{
                "index": 0,
                "message": {"role": "assistant", "content": json.dumps(answer), "refusal": None},
                "finish_reason": "stop",
            }],
            "usage": {"prompt_tokens": 0, "completion_tokens": 0, "total_tokens": 0},
        }).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, format, *args):
        sys.stderr.write(format % args + "\n")


if __name__ == "__main__":
    server = HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 0), Handler)
    print(f"listening on {server.server_port}", flush=True)
    server.serve_forever()
