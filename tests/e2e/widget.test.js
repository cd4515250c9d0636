// End-to-end test of the chat widget: site/start serves Default.aspx, headless Chromium signs two
// users in on two pages, and a message sent from one page's contacts window shows on the other.
const { test, before, after } = require('node:test');
const path = require('node:path');
const { spawn } = require('node:child_process');
const { chromium } = require('playwright-core');

const site = 'http://127.0.0.1:8080/';
let server, browser;

before(async () => {
    server = spawn(path.join(__dirname, '../../site/start'), { detached: true, stdio: 'inherit' });
    for (let i = 0; !(await fetch(site).then(r => r.ok, () => false)); i++) {
        if (i > 180) throw new Error('site/start did not answer');
        await new Promise(resolve => setTimeout(resolve, 1000));
    }
    browser = await chromium.launch({
        executablePath: '/usr/bin/chromium',
        args: ['--headless', '--no-sandbox', '--disable-gpu', '--disable-quic', '--no-first-run',
            '--disable-background-networking', '--disable-component-update', '--disable-sync']
    });
});

after(async () => {
    if (browser) await browser.close();
    process.kill(-server.pid);
});

async function signIn(userId, name) {
    const page = await (await browser.newContext()).newPage();
    await page.goto(site);
    await page.fill('#UserId', userId);
    await page.fill('#Username', name);
    await Promise.all([page.waitForNavigation(), page.click('#SignInButton')]);
    return page;
}

const chat = title => `.mc-chat:has(.mc-title:text-is("${title}"))`;

test('a message sent from the contacts window shows on the other page', async () => {
    const run = Date.now();
    const bob = await signIn('bob' + run, 'Bob');
    const alice = await signIn('alice' + run, 'Alice');
    await alice.click(`.mc-contact[data-userid="bob${run}"]`);
    await alice.fill(chat('Bob') + ' .mc-input', 'hello bob');
    await alice.press(chat('Bob') + ' .mc-input', 'Enter');
    await bob.waitForSelector(chat('Alice') + ' .mc-text:text-is("hello bob")', { timeout: 30000 });
});
