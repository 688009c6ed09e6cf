#!/usr/bin/env python3
"""Generates the C# Resource classes of the app (WorkingTimerApp) and of the Android library (WorkingTimerAndroidCommon) from their
Resources/ folders, the way Xamarin.Android's build would.

Usage (from anywhere; paths are relative to the repo):
    python3 scripts/make_resource.py           # write both Resource.designer.cs files
    python3 scripts/make_resource.py --check   # write nothing; exit 1 if a file is stale or a
                                               # Resource.<Type>.<Name> named in the code is missing

Needs Debian's aapt and framework-res (installs nothing itself):
    apt-get install -y aapt android-framework-res

What it does:
  * app: aapt package -m over WorkingTimerApp/Resources with WorkingTimerAndroidCommon/Resources
    as an overlay (--auto-add-overlay), so the app's R holds the library's resources too, as Android's
    merge does. Output: WorkingTimerApp/src/Resource.designer.cs, namespace WorkingTimer.App,
    `public const int` fields (the code uses ids as case labels).
  * library: aapt package -m over WorkingTimerAndroidCommon/Resources alone (with a throw-away
    manifest). Output: WorkingTimerAndroidCommon/src/Resource.designer.cs, namespace
    WorkingTimer.AndroidCommon, `public static int` fields that ResourceIdManager.UpdateIdValues()
    overwrites with the app's values by name. Nested classes that the library's hand-written src/Resource.cs
    already declares (Styleable, Xml) are not emitted again.
  * C# field names take the case the code uses (Resource.Layout.Fragment_InitSetup for the file
    layout/fragment_initsetup.xml); values that the existing code already gives keep that value.
The output depends only on the inputs, so re-running it gives the same files.
"""
import os
import re
import shutil
import subprocess
import sys
import tempfile

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
APP_DIR = os.path.join(ROOT, 'WorkingTimerApp')
LIB_DIR = os.path.join(ROOT, 'WorkingTimerAndroidCommon')
APP_RES = os.path.join(APP_DIR, 'Resources')
LIB_RES = os.path.join(LIB_DIR, 'Resources')
APP_MANIFEST = os.path.join(APP_RES, 'AndroidManifest.xml')
APP_OUT = os.path.join(APP_DIR, 'src', 'Resource.designer.cs')
LIB_OUT = os.path.join(LIB_DIR, 'src', 'Resource.designer.cs')
APP_NS = 'WorkingTimer.App'
LIB_NS = 'WorkingTimer.AndroidCommon'
LIB_PACKAGE = 'workingtimer.androidcommon'
FRAMEWORK_RES = '/usr/share/android-framework-res/framework-res.apk'
# aapt's default ignore pattern plus the manifest, which lives in the app's Resources folder.
IGNORE_ASSETS = '!.svn:!.git:.*:<dir>_*:!CVS:!thumbs.db:!picasa.ini:!*.scc:*~:!AndroidManifest.xml'

# R.java class name -> Xamarin.Android's nested class name.
TYPE_NAMES = {
    'anim': 'Animation', 'animator': 'Animator', 'array': 'Array', 'attr': 'Attribute',
    'bool': 'Boolean', 'color': 'Color', 'dimen': 'Dimension', 'drawable': 'Drawable',
    'font': 'Font', 'fraction': 'Fraction', 'id': 'Id', 'integer': 'Integer',
    'interpolator': 'Interpolator', 'layout': 'Layout', 'menu': 'Menu', 'mipmap': 'Mipmap',
    'plurals': 'Plurals', 'raw': 'Raw', 'string': 'String', 'style': 'Style',
    'styleable': 'Styleable', 'transition': 'Transition', 'xml': 'Xml',
}
CS_KEYWORDS = set('''abstract as base bool break byte case catch char checked class const continue
decimal default delegate do double else enum event explicit extern false finally fixed float for
foreach goto if implicit in int interface internal is lock long namespace new null object operator
out override params private protected public readonly ref return sbyte sealed short sizeof
stackalloc static string struct switch this throw true try typeof uint ulong unchecked unsafe ushort
using virtual void volatile while'''.split())

GENERATED = 'Resource.designer.cs'
# Resource.<Type>.<Name>, Resources.<Type>.<Name> (alias) and WorkingTimer.App.Resource.<Type>.<Name>;
# Android.Resource.* (the framework's) is excluded by the look-behind.
USE_RE = re.compile(r'(?<![\w.])(?:WorkingTimer\.(?:App|AndroidCommon)\.)?Resources?\.([A-Z]\w*)\.(\w+)')
CLASS_RE = re.compile(r'\bpartial\s+class\s+(\w+)')
FIELD_RE = re.compile(r'\bpublic\s+(?:static|const)\s+int\s+(\w+)\s*=\s*(0[xX][0-9a-fA-F]+|\d+)\s*;')
NS_RE = re.compile(r'\bnamespace\s+([\w.]+)')


def fail(msg):
    sys.stderr.write('make_resource: ' + msg + '\n')
    sys.exit(1)


def cs_files(folder):
    for dirpath, dirnames, filenames in os.walk(os.path.join(folder, 'src')):
        dirnames.sort()
        for f in sorted(filenames):
            if f.endswith('.cs') and f != GENERATED:
                yield os.path.join(dirpath, f)


def read(path):
    with open(path, encoding='utf-8-sig') as f:
        return f.read()


def code_names():
    """(C# type, lower-case name) -> name as the code spells it, from the library's and the app's sources; and the
    set of (C# type, name) that the library's own code uses."""
    names, lib_uses = {}, set()
    for folder in (LIB_DIR, APP_DIR):
        for path in cs_files(folder):
            for m in USE_RE.finditer(read(path)):
                cs_type, name = m.group(1), m.group(2)
                if cs_type not in TYPE_NAMES.values():
                    continue
                key = (cs_type, name.lower())
                if names.setdefault(key, name) != name:
                    fail('%s names Resource.%s.%s, elsewhere spelt %s' % (path, cs_type, name, names[key]))
                if folder == LIB_DIR:
                    lib_uses.add((cs_type, name))
    return names, lib_uses


def existing_declarations():
    """Hand-written Resource classes: namespace -> {C# type: {name: value}}."""
    found = {}
    for folder in (LIB_DIR, APP_DIR):
        for path in cs_files(folder):
            text = read(path)
            if not re.search(r'\bpartial\s+class\s+Resource\b', text):
                continue
            ns = NS_RE.search(text).group(1)
            decl = found.setdefault(ns, {})
            # Nested classes in order; a field belongs to the nearest class declared before it.
            classes = [(m.start(), m.group(1)) for m in CLASS_RE.finditer(text)]
            for cls_pos, cls in classes:
                if cls != 'Resource':
                    decl.setdefault(cls, {})
            for m in FIELD_RE.finditer(text):
                owner = [c for p, c in classes if p < m.start()][-1]
                decl.setdefault(owner, {})[m.group(1)] = int(m.group(2), 0)
    return found


def run_aapt(manifest, res_dirs, out_dir):
    os.makedirs(out_dir, exist_ok=True)
    cmd = ['aapt', 'package', '-f', '-m', '-J', out_dir, '-M', manifest]
    for d in res_dirs:
        cmd += ['-S', d]
    if len(res_dirs) > 1:
        cmd.append('--auto-add-overlay')
    cmd += ['--ignore-assets', IGNORE_ASSETS, '-I', FRAMEWORK_RES]
    proc = subprocess.run(cmd, stdout=subprocess.PIPE, stderr=subprocess.STDOUT, universal_newlines=True)
    if proc.returncode != 0:
        fail('aapt failed:\n  ' + ' '.join(cmd) + '\n' + proc.stdout)
    for dirpath, _, filenames in os.walk(out_dir):
        if 'R.java' in filenames:
            return parse_r_java(os.path.join(dirpath, 'R.java'))
    fail('aapt wrote no R.java')


def parse_r_java(path):
    """{aapt type: {name: value}}; int[] styleables are skipped (there are none)."""
    types, cur = {}, None
    for line in read(path).splitlines():
        m = re.match(r'\s*public static final class (\w+) \{', line)
        if m:
            cur = types.setdefault(m.group(1), {})
            continue
        m = re.match(r'\s*public static final int (\w+)=(0x[0-9a-fA-F]+|\d+);', line)
        if m and cur is not None:
            cur[m.group(1)] = int(m.group(2), 0)
    return types


def to_cs(r_types, names, fixed):
    """{C# type: {C# name: value}} with the code's spelling and the code's fixed values."""
    result = {}
    for aapt_type, entries in r_types.items():
        if aapt_type not in TYPE_NAMES:
            fail('unknown resource type %s in R.java' % aapt_type)
        cs_type = TYPE_NAMES[aapt_type]
        out = result.setdefault(cs_type, {})
        for name, value in entries.items():
            cs_name = names.get((cs_type, name.lower()), name)
            if cs_name == cs_type:
                fail('Resource.%s.%s: a member cannot have its class name' % (cs_type, cs_name))
            out[cs_name] = fixed.get(cs_type, {}).get(cs_name, value)
        taken = {}
        for n, v in out.items():
            if v in taken:
                fail('Resource.%s.%s and .%s share 0x%08X' % (cs_type, taken[v], n, v))
            taken[v] = n
    return result


def ident(name):
    return '@' + name if name in CS_KEYWORDS else name


def render(ns, classes, is_app, skip_classes):
    kind = 'true' if is_app else 'false'
    lines = [
        '// <auto-generated>',
        '// Generated by scripts/make_resource.py from the Resources folder(s) with aapt. Do not edit;',
        '// change the resources and run: python3 scripts/make_resource.py',
        '// </auto-generated>',
        '#pragma warning disable 1591',
        '',
        '[assembly: global::Android.Runtime.ResourceDesignerAttribute("%s.Resource", IsApplication = %s)]' % (ns, kind),
        '',
        'namespace %s' % ns,
        '{',
        '    public partial class Resource',
        '    {',
    ]
    emitted = [c for c in sorted(classes) if c not in skip_classes]
    for i, cls in enumerate(emitted):
        if i:
            lines.append('')
        lines.append('        public partial class %s' % cls)
        lines.append('        {')
        fields = sorted(classes[cls].items(), key=lambda kv: (kv[0].lower(), kv[0]))
        for name, value in fields:
            mod = 'const' if is_app else 'static'
            lines.append('            public %s int %s = 0x%08X;' % (mod, ident(name), value))
        if not is_app:
            lines += [
                '',
                '            static %s()' % cls,
                '            {',
                '                global::Android.Runtime.ResourceIdManager.UpdateIdValues();',
                '            }',
                '',
                '            private %s()' % cls,
                '            {',
                '            }',
            ]
        lines.append('        }')
    lines += ['    }', '}', '#pragma warning restore 1591', '']
    return '\n'.join(lines)


def main(argv):
    check = '--check' in argv[1:]
    unknown = [a for a in argv[1:] if a != '--check']
    if unknown:
        fail('unknown arguments %s\n%s' % (' '.join(unknown), __doc__))
    if shutil.which('aapt') is None or not os.path.isfile(FRAMEWORK_RES):
        fail('needs aapt and %s: apt-get install -y aapt android-framework-res' % FRAMEWORK_RES)

    names, lib_uses = code_names()
    declared = existing_declarations()
    fixed = {}
    for decl in declared.values():
        for cls, fields in decl.items():
            fixed.setdefault(cls, {}).update(fields)

    tmp = tempfile.mkdtemp(prefix='make_resource.')
    try:
        app_r = run_aapt(APP_MANIFEST, [APP_RES, LIB_RES], os.path.join(tmp, 'app'))
        lib_manifest = os.path.join(tmp, 'lib', 'AndroidManifest.xml')
        os.makedirs(os.path.dirname(lib_manifest))
        with open(lib_manifest, 'w') as f:
            f.write('<manifest xmlns:android="http://schemas.android.com/apk/res/android" '
                    'package="%s"><application /></manifest>\n' % LIB_PACKAGE)
        lib_r = run_aapt(lib_manifest, [LIB_RES], os.path.join(tmp, 'lib', 'gen'))
    finally:
        shutil.rmtree(tmp, ignore_errors=True)

    app_classes = to_cs(app_r, names, fixed)
    lib_classes = to_cs(lib_r, names, fixed)
    lib_declared = declared.get(LIB_NS, {})
    outputs = [
        (APP_OUT, render(APP_NS, app_classes, True, set(declared.get(APP_NS, {})))),
        (LIB_OUT, render(LIB_NS, lib_classes, False, set(lib_declared))),
    ]

    # Every Resource.<Type>.<Name> in the code must exist in the app's classes (the app sees only
    # those); the library's LoaderDialog resolves in the library's classes or its hand-written ones.
    missing = ['Resource.%s.%s' % (t, n) for (t, _), n in sorted(names.items())
               if n not in app_classes.get(t, {})]
    missing += ['%s.Resource.%s.%s' % (LIB_NS, t, n) for t, n in sorted(lib_uses)
                if n not in lib_classes.get(t, {}) and n not in lib_declared.get(t, {})]
    if missing:
        fail('not in any resource: ' + ', '.join(missing))

    stale = []
    for path, text in outputs:
        old = read(path) if os.path.exists(path) else None
        if old != text:
            stale.append(os.path.relpath(path, ROOT))
            if not check:
                with open(path, 'w', encoding='utf-8', newline='\n') as f:
                    f.write(text)
    counts = ', '.join('%s %d' % (c, len(f)) for c, f in sorted(app_classes.items()))
    if check:
        if stale:
            fail('stale: ' + ', '.join(stale) + ' (run python3 scripts/make_resource.py)')
        print('make_resource: up to date (%s)' % counts)
    else:
        print('make_resource: %s (%s)' % ('wrote ' + ', '.join(stale) if stale else 'unchanged', counts))


if __name__ == '__main__':
    main(sys.argv)
