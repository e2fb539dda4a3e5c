// Stands in for the EPANET toolkit's native library epanet2 (run by libepanet2.so, see epanet2.c):
// solves the hydraulics of an EPANET .inp file with the npm package epanet-js (EPANET compiled to
// WebAssembly) and prints the results on standard output for the C side to read.
//
// Usage: node epanet2.js <input file> <report file or "">
//
// Standard output, one record a line, numbers in plain decimal form:
//   count <code> <value>                  for the count codes 0..5 (EN_NODECOUNT .. EN_CONTROLCOUNT)
//   node <index> <demand> <head>          EN_DEMAND (9) and EN_HEAD (10), index 1-based, input order
//   link <index> <flow> <velocity> <headloss>   EN_FLOW (8), EN_VELOCITY (9), EN_HEADLOSS (10)
//   error <code>                          EPANET's error code, 0 when all went well, else a warning
//                                         code (1..6, the results are still given) or an error code
//                                         (100 and up, no results); always the last line
// The report EPANET writes is copied to the report file (when one is named).
'use strict';

const fs = require('fs');
const path = require('path');

/** Error code given when the solver cannot be started or its answer cannot be read. */
const ERR_NO_SOLVER = 307;

/**
 * Loads epanet-js: through NODE_PATH (the C side sets it to the node_modules folder recorded when
 * it was built), else from a node_modules folder beside this file, else from the source folder as
 * seen from the repository's bin/ folder.
 */
function loadEpanet() {
    const candidates = [
        'epanet-js',
        path.join(__dirname, 'node_modules', 'epanet-js'),
        path.join(__dirname, '..', 'stubs', 'epanet2', 'node_modules', 'epanet-js'),
    ];
    for (const name of candidates) {
        try {
            return require(name);
        } catch (e) {
            if (e.code !== 'MODULE_NOT_FOUND') throw e;
        }
    }
    throw new Error('epanet-js not found; run: npm ci --prefix stubs/epanet2');
}

/** EPANET's error code out of an epanet-js error ("EPANET Error 200: ..."), else ERR_NO_SOLVER. */
function errorCode(e) {
    const m = /EPANET Error (\d+)/.exec(String(e && e.message));
    return m ? parseInt(m[1], 10) : ERR_NO_SOLVER;
}

function num(v) {
    return Number.isFinite(v) ? String(v) : '0';
}

async function main() {
    const inputFile = process.argv[2];
    const reportFile = process.argv[3] || '';
    const out = [];
    let code = 0;
    let report = '';
    let failure = null;
    let warning = 0;

    // epanet-js passes EPANET's warnings (codes below 100) to console.warn instead of returning
    // them; the toolkit returns the highest one from ENsolveH, so they are caught here.
    console.warn = (...args) => {
        const m = /Warning (\d+)/.exec(args.join(' '));
        if (m) warning = Math.max(warning, parseInt(m[1], 10));
        else process.stderr.write(args.join(' ') + '\n');
    };

    try {
        const { Workspace, Project } = loadEpanet();
        const ws = new Workspace();
        await ws.loadModule();
        const project = new Project(ws);

        // EPANET runs inside the WebAssembly module's own file system: the input is copied in and
        // the report copied out.
        const inpName = path.basename(inputFile) || 'input.inp';
        const rptName = 'epanet2-report.rpt';
        try {
            let data;
            try {
                data = fs.readFileSync(inputFile);
            } catch (e) {
                throw new Error('EPANET Error 302: cannot open input file ' + inputFile);
            }
            ws.writeFile(inpName, data);
            project.open(inpName, rptName, '');
            project.solveH();

            for (let c = 0; c <= 5; c++) out.push('count ' + c + ' ' + project.getCount(c));
            const nodes = project.getCount(0);
            for (let i = 1; i <= nodes; i++) {
                out.push('node ' + i + ' ' + num(project.getNodeValue(i, 9)) + ' ' + num(project.getNodeValue(i, 10)));
            }
            const links = project.getCount(2);
            for (let i = 1; i <= links; i++) {
                out.push('link ' + i + ' ' + num(project.getLinkValue(i, 8)) + ' ' +
                    num(project.getLinkValue(i, 9)) + ' ' + num(project.getLinkValue(i, 10)));
            }
        } catch (e) {
            code = errorCode(e);
            failure = String(e.message);
        } finally {
            // Closing flushes the report file; a project whose open failed is closed as well.
            try { project.close(); } catch (e) { /* nothing left to close */ }
        }

        let text = '';
        try { text = ws.readFile(rptName); } catch (e) { /* no report written */ }
        if (failure && !/Error \d+/.test(text)) text += '  ' + failure.replace(/^EPANET /, '') + '\n';
        if (text && !text.endsWith('\n')) text += '\n';
        report = text;
    } catch (e) {
        code = errorCode(e);
        report = '  Error ' + code + ': ' + String(e && e.message) + '\n';
    }

    if (code !== 0) out.length = 0;
    else code = warning;
    if (reportFile) {
        try {
            fs.writeFileSync(reportFile, report);
        } catch (e) {
            process.stderr.write('epanet2: cannot write report file ' + reportFile + ': ' + e.message + '\n');
            if (code === 0) code = 303;
        }
    }
    out.push('error ' + code);
    process.stdout.write(out.join('\n') + '\n');
}

main().catch((e) => {
    process.stderr.write('epanet2: ' + (e && e.stack || e) + '\n');
    process.stdout.write('error ' + ERR_NO_SOLVER + '\n');
});
