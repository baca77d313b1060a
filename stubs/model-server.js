// Stand-in for the LM Studio (OpenAI-style) and Ollama HTTP APIs that the library's providers call.
// Embeddings are 768 hashed word counts, normalised; chat replies are built from the messages received.
// Usage: node model-server.js PORT [MODEL_ID ...]   (defaults: the providers' default model ids)
const http = require('http');

const port = Number(process.argv[2] || 1234);
const models = process.argv.length > 3 ? process.argv.slice(3) : [
  'nomic-embed-text-v1.5-GGUF', 'nomic-embed-text', 'llama-3.2-3b-instruct', 'qwen3-coder-38b-instruct',
];
const dimensions = 768;

const words = (text) => String(text).toLowerCase().match(/[\p{L}\p{N}]+/gu) || [];

function embed(text) {
  const vector = new Array(dimensions).fill(0);
  for (const word of words(text)) {
    let hash = 2166136261;
    for (const ch of word) hash = Math.imul(hash ^ ch.codePointAt(0), 16777619) >>> 0;
    vector[hash % dimensions] += (hash & 0x80000000) ? -1 : 1;
  }
  const norm = Math.sqrt(vector.reduce((sum, v) => sum + v * v, 0)) || 1;
  return vector.map((v) => v / norm);
}

function reply(messages) {
  const user = messages.filter((m) => m.role === 'user').map((m) => m.content).join('\n');
  const system = messages.filter((m) => m.role === 'system').map((m) => m.content).join('\n');
  const context = system.split(/Relevant context from [^:\n]*:\n/)[1];
  let content = `You asked: ${user}`;
  if (context) content += `\nFrom the context: ${context.trim().split('\n').join('; ')}`;
  return content;
}

function send(res, status, body) {
  res.writeHead(status, { 'Content-Type': 'application/json' });
  res.end(JSON.stringify(body));
}

const routes = {
  'GET /v1/models': () => [200, { object: 'list', data: models.map((id) => ({ id, object: 'model' })) }],
  'POST /v1/embeddings': (body) => [200, { object: 'list', model: body.model, data: [{ index: 0, embedding: embed(body.input) }] }],
  'POST /api/embeddings': (body) => [200, { embedding: embed(body.prompt) }],
  'POST /api/show': (body) => models.includes(body.name)
    ? [200, { modelfile: `FROM ${body.name}`, details: { family: 'stand-in' } }]
    : [404, { error: `model '${body.name}' not found` }],
  'POST /v1/chat/completions': (body) => {
    if (!models.includes(body.model)) return [404, { error: `model '${body.model}' not found` }];
    const messages = body.messages || [];
    const content = reply(messages);
    const promptTokens = messages.reduce((sum, m) => sum + words(m.content).length, 0);
    const completionTokens = words(content).length;
    return [200, {
      object: 'chat.completion',
      model: body.model,
      choices: [{ index: 0, message: { role: 'assistant', content }, finish_reason: 'stop' }],
      usage: { prompt_tokens: promptTokens, completion_tokens: completionTokens, total_tokens: promptTokens + completionTokens },
    }];
  },
};

http.createServer((req, res) => {
  let data = '';
  req.on('data', (chunk) => { data += chunk; });
  req.on('end', () => {
    const route = routes[`${req.method} ${req.url.split('?')[0]}`];
    if (!route) return send(res, 404, { error: 'not found' });
    try {
      const [status, body] = route(data ? JSON.parse(data) : {});
      send(res, status, body);
    } catch (err) {
      send(res, 400, { error: err.message });
    }
  });
}).listen(port, '127.0.0.1', () => console.log(`model-server listening on ${port}`));
