#!/usr/bin/env python3
"""Makes the Xamarin-style `Resource` class of an Android project from its Resources folder.

As Xamarin.Android's build does: the resource files are staged with lower-case names for aapt,
aapt (Debian's) assigns the ids and writes R.txt, and R.txt becomes a C# class whose names keep
the case of the original files.
usage: make_resource_class.py RESOURCES_DIR MANIFEST NAMESPACE OUT_DIR
"""
import os, re, shutil, subprocess, sys

FRAMEWORK = '/usr/share/android-framework-res/framework-res.apk'
KINDS = {'attr': 'Attribute', 'color': 'Color', 'dimen': 'Dimension', 'drawable': 'Drawable',
         'id': 'Id', 'layout': 'Layout', 'menu': 'Menu', 'string': 'String', 'style': 'Style',
         'styleable': 'Styleable', 'array': 'Array', 'raw': 'Raw', 'xml': 'Xml', 'anim': 'Animation'}

res_dir, manifest, namespace, out_dir = sys.argv[1:5]
stage = os.path.join(out_dir, 'res')
shutil.rmtree(stage, ignore_errors=True)
names = {}
for folder in os.listdir(res_dir):
    os.makedirs(os.path.join(stage, folder))
    for name in os.listdir(os.path.join(res_dir, folder)):
        base = os.path.splitext(name)[0]
        names[(folder.split('-')[0], base.lower())] = base
        shutil.copy(os.path.join(res_dir, folder, name), os.path.join(stage, folder, name.lower()))

subprocess.run(['aapt', 'package', '-f', '-m', '-M', manifest, '-S', stage, '-I', FRAMEWORK,
                '-J', out_dir, '--output-text-symbols', out_dir], check=True)

classes = {}
for line in open(os.path.join(out_dir, 'R.txt')):
    m = re.match(r'(int(?:\[\])?) (\w+) (\w+) (.*)', line.strip())
    if not m:
        continue
    type_, kind, name, value = m.groups()
    name = names.get((kind, name), name)
    if type_ == 'int[]':
        decl = 'public static int[] %s = new int[] %s;' % (name, value)
    else:
        decl = 'public const int %s = %s;' % (name, value)
    classes.setdefault(KINDS.get(kind, kind.capitalize()), []).append(decl)

with open(os.path.join(out_dir, 'Resource.designer.cs'), 'w') as f:
    f.write('// Generated from R.txt by build/make_resource_class.py.\nnamespace %s\n{\n' % namespace)
    f.write('    public partial class Resource\n    {\n')
    for cls in sorted(classes):
        f.write('        public partial class %s\n        {\n' % cls)
        for decl in classes[cls]:
            f.write('            %s\n' % decl)
        f.write('        }\n')
    f.write('    }\n}\n')
