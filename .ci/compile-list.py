#!/usr/bin/env python3
"""Rewrites the <Compile Remove> list of src/Game.csproj: builds, leaves out every file with an
error, and repeats until the build is clean; then writes the list grouped by the first error.
Run it from the project's root after a change that makes files compile: python3 .ci/compile-list.py"""
import collections, os, re, subprocess, sys

root = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
proj = os.path.join(root, "src", "Game.csproj")
MISSING = {"CS0246", "CS0234", "CS0103", "CS0117", "CS1061", "CS0426", "CS0400", "CS0538", "CS0012"}
DUPLICATE = {"CS0101", "CS0111", "CS0102", "CS0579", "CS0756", "CS0260", "CS0263", "CS0229", "CS0121", "CS0104"}
GROUPS = ["names a type, namespace or member that the build does not hold: a class still missing, or one whose file is left out too",
          "declares a name that another file declares too (a duplicate copy)",
          "names a class in a `using` directive as if it were a namespace",
          "calls a member in another form than the one that is written (arguments, conversions)"]
error = re.compile(r"^src/(.+?)\(\d+,\d+\): error (CS\d+): ")


def write(text):
    with open(proj) as f:
        xml = f.read()
    # The last such group is the computed list; the one before it (other-version copies) is kept by hand.
    groups = list(re.finditer(r"(<ItemGroup Condition=\"'\$\(AllFiles\)' != 'true'\">\n).*?(  </ItemGroup>)", xml, flags=re.S))
    last = groups[-1]
    xml = xml[:last.start()] + last.group(1) + text + last.group(2) + xml[last.end():]
    with open(proj, "w") as f:
        f.write(xml)


def items(files):
    return "".join('    <Compile Remove="%s" />\n' % f for f in files)


removed = collections.OrderedDict()  # file -> (round, first error code)
rounds = 0
while True:
    rounds += 1
    write(items(sorted(removed)))
    out = subprocess.run(["dotnet", "build", proj, "-v:q", "-nologo", "-clp:NoSummary"],
                         cwd=root, capture_output=True, text=True).stdout
    new = collections.OrderedDict()
    for line in out.splitlines():
        m = error.match(line.strip().replace(root + "/", ""))
        if m and m.group(1) not in removed and m.group(1) not in new:
            new[m.group(1)] = (rounds, m.group(2))
    if not new:
        break
    removed.update(new)
groups = collections.OrderedDict((g, []) for g in GROUPS)
for f, (r, code) in removed.items():
    g = 0 if code in MISSING else 1 if code in DUPLICATE else 2 if code == "CS0138" else 3
    groups[GROUPS[g]].append(f)
write("".join("    <!-- %s -->\n" % g + items(sorted(fs, key=str.lower)) for g, fs in groups.items() if fs))
print("%d files left out" % len(removed), file=sys.stderr)
