// Stand-in for the MobServe desktop server: answers every request with its process id and folder.
import { createServer } from 'node:http';

createServer((req, res) => res.end(process.pid + ' ' + process.cwd())).listen(process.env.PORT || 8080, '127.0.0.1');
