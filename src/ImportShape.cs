/*
 * Imports STL, OBJ and 3MF meshes into the scene from four sources: a file dialog, a folder
 * dialog, dropped files or a path on the command line. Each entry coroutine trims its path list to
 * the free shape limit. It then calls addShape once per file and waits on its done callback before
 * starting the next, so files load one after another under one loading bar. addShape parses the
 * file on a background thread, whose progress reaches the bar through ThreadDispatch. Back on the
 * main thread it builds a GameObject per mesh and registers it in SharedShapes' static
 * dictionaries, the file lister and the history. The isWorking flag makes each entry coroutine
 * return at once while another import runs.
 */
using Crosstales.FB;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

public class ImportShape : MonoBehaviour
{
    /// <summary>
    /// Lowercase extensions without dots; they filter the file dialog and are matched by substring
    /// against the extension of a command-line path.
    /// </summary>
    private string[] EXTENSION = { "stl", "obj", "3mf" };

    public SharedShapes _sharedShapes;
    public FileLister _fileLister;
    public RunLoading _loading;

    /// <summary>
    /// Chooses whether the attached button opens the multi-file dialog or the folder dialog; it is
    /// read once, in Awake.
    /// </summary>
    public TypeToOpen typeToOpen;
    public enum TypeToOpen { Files, Folders};

    /// <summary>
    /// Start folder of the dialogs, reloaded from PlayerPrefs on each open so it follows the folder
    /// of the last import.
    /// </summary>
    private string defaultPath;

    private Button b_addShape;

    /// <summary>
    /// Set for the whole of an import coroutine and cleared at its end or at an early exit; every
    /// entry coroutine returns at once while it is set.
    /// </summary>
    private bool isWorking;

    /// <summary>
    /// Resets the shared shape dictionaries, so anything registered before this Awake is dropped.
    /// When no default folder has been stored yet, the user's profile folder is saved so the first
    /// dialog opens there.
    /// </summary>
    void Awake()
    {
        isWorking = false;

        SharedShapes._shapes = new Dictionary<string, Mesh>();
        SharedShapes._shapesGo = new Dictionary<string, GameObject>();

        if (string.IsNullOrEmpty(PlayerPrefs.GetString("defaultPath")))
        {
            PlayerPrefs.SetString("defaultPath", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
        }

        try
        {
            // A GameObject without a Button leaves b_addShape null, and the listener call throws
            // into the catch below; drag and drop is still wired up after it.
            b_addShape = GetComponent<Button>();
            if (typeToOpen == TypeToOpen.Files)
            {
                b_addShape.onClick.AddListener(() => StartCoroutine(openShape()));
            }
            else if (typeToOpen == TypeToOpen.Folders)
            {
                b_addShape.onClick.AddListener(() => StartCoroutine(openFolder()));
            }
        }
        catch (Exception)
        {
            Debug.Log("[ImportShape] ne contient pas de boutons");
        }

        // Dropped paths go through the same coroutine as a command-line file, so they also obey
        // the busy flag and the shape limit.
        UniversalDragDrop.DragDrop.onDrop(paths =>
        {
            StartCoroutine(onFilesDropped(paths));
        });
    }

    /// <summary>
    /// Rebuilds a file path passed on the command line. The line is split on spaces, and every
    /// piece after the program name is joined back with single spaces before quotes are stripped,
    /// so a quoted path with spaces survives: "C:\My Models\a.stl" splits into two pieces and comes
    /// back as C:\My Models\a.stl.
    /// </summary>
    private void Start()
    {
        string[] parameters = Environment.CommandLine.Split(' ');

        if (parameters.Length < 1)
        {
            Debug.Log("There is no file that is trying to be opened!");
            return;
        }

        string _file = "";
        for (int i = 1; i < parameters.Length; i++)
        {
            _file += parameters[i];
            if (i >= 1 && i < parameters.Length - 1)
            {
                _file += " ";
            }
        }
        _file = _file.Replace("\"", "");

        // Get the file extention
        try
        {
            // Any exception here, from the path calls or the coroutine start, is swallowed by the
            // empty catch and nothing is imported.
            String _extension = Path.GetExtension(_file).ToLower();
            bool _isRightFile = false;

            foreach(string _s in EXTENSION)
            {
                // The extension is lowered first, so ".STL" and ".stl" both match "stl".
                if (_extension.Contains(_s))
                {
                    _isRightFile = true;
                    break;
                }
            }

            // Only a component set to Files imports the path; a Folders component ignores it.
            if (_isRightFile && typeToOpen == TypeToOpen.Files)
            {
                StartCoroutine(onFilesDropped(new string[] { _file }));
            }
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Lets the user pick several model files, then imports them one at a time. The button shows as
    /// active for the whole run and is reset, together with isWorking, on every exit path.
    /// </summary>
    IEnumerator openShape()
    {
        if (isWorking)
            yield break;

        GetComponent<ButtonSupervised>().setActive(true);
        isWorking = true;

        defaultPath = PlayerPrefs.GetString("defaultPath");
        defaultPath = string.IsNullOrEmpty(defaultPath) ? "" : defaultPath;

        // A null result, like a list holding only empty entries, ends the coroutine with the
        // button and the busy flag reset.
        string[] path = FileBrowser.OpenFiles("Open File", defaultPath, EXTENSION);

        List<string> _listPath = new List<string>();
        if (path == null)
        {
            GetComponent<ButtonSupervised>().setActive(false);
            isWorking = false;
            yield break;
        }
        else
        {
            // check if there is one path empty
            for (int i = 0; i < path.Length; i++)
            {
                if (!string.IsNullOrEmpty(path[i]))
                {
                    _listPath.Add(path[i]);
                }
            }

            if (_listPath.Count == 0)
            {
                GetComponent<ButtonSupervised>().setActive(false);
                isWorking = false;
                yield break;
            }

            path = _listPath.ToArray();
        }

        if (path.Length > 0)
        {
            // The folder of the first chosen file becomes the start folder of the next dialog.
            PlayerPrefs.SetString("defaultPath", Path.GetDirectoryName(path[0]));
        }

        /* PRO ONLY */
        if (SharedShapes._shapes.Count + path.Length >= BuildConfig.Free_maximumShapes)
        {
            // Once the shapes already loaded plus the new files reach the free limit, the alert is
            // shown and the list is cut to at most limit + 1 − loaded entries. With a limit of 5
            // and 3 shapes loaded, 4 chosen files give 3 + 4 = 7 ≥ 5, so only the first min(4, 3)
            // = 3 are kept; addShape then applies its own cap to each file.
            SingletonUI<AlertUpgradeToPro>.instance.show();
            var newPath = new string[Math.Min(path.Length, BuildConfig.Free_maximumShapes + 1 - SharedShapes._shapes.Count)];
            Array.Copy(path, newPath, newPath.Length);
            path = newPath;
        }
        /* ************* */

        _loading.init(1);

        bool _next = false;
        for (int i = 0; i < path.Length; i++)
        {
            // Each file owns an equal slice of the 0–100 bar, and its own 0–100 progress is scaled
            // into that slice. With 4 files, the third (i = 2) at 50% shows 2 × 25 + 25 × 0.5 =
            // 62.5, set as 62.
            float _step = 100f / path.Length;
            float _currentPercent = i * _step;

            _loading.setStatusBis(Path.GetFileName(path[i]));
            StartCoroutine(addShape(path[i], (percent) =>
            {
                // The readers call progress from their worker thread, so the bar update is queued
                // for ThreadDispatch to run instead of being made there.
                ThreadDispatch.Instance().Enqueue(() =>
                {
                    _loading.set((int)(_currentPercent + _step * (percent / 100f)));
                });
            }, () =>
            {
                _next = true;
            }));
            // Files load strictly one after another: addShape sets _next through its done
            // callback, and the flag is cleared before the next file starts.
            yield return new WaitUntil(() => _next);
            _next = false;
        }

        // Runs once after all files are in, not once per file.
        SharedShapes.checkShapeIsOutside();

        _loading.endLoading();
        isWorking = false;
        GetComponent<ButtonSupervised>().setActive(false);
    }
    /// <summary>
    /// Imports every file directly inside a chosen folder, following the same steps as openShape.
    /// Subfolders are not searched, and files with other extensions reach addShape, which reads
    /// nothing for them.
    /// </summary>
    IEnumerator openFolder()
    {
        if (isWorking)
            yield break;

        GetComponent<ButtonSupervised>().setActive(true);
        isWorking = true;

        defaultPath = PlayerPrefs.GetString("defaultPath");
        string path = FileBrowser.OpenSingleFolder("Open Folder", defaultPath);

        if (string.IsNullOrEmpty(path))
        {
            GetComponent<ButtonSupervised>().setActive(false);
            isWorking = false;
            yield break;
        }

        // The parent of the chosen folder is stored, so the next dialog opens one level above it.
        PlayerPrefs.SetString("defaultPath", Path.GetDirectoryName(path));

        string[] _pathFiles = Directory.GetFiles(path);

        /* PRO ONLY */
        if (SharedShapes._shapes.Count + _pathFiles.Length >= BuildConfig.Free_maximumShapes)
        {
            SingletonUI<AlertUpgradeToPro>.instance.show();
            var newPath = new string[Math.Min(_pathFiles.Length, BuildConfig.Free_maximumShapes + 1 - SharedShapes._shapes.Count)];
            Array.Copy(_pathFiles, newPath, newPath.Length);
            _pathFiles = newPath;
        }
        /* ************* */

        _loading.init(1);
        bool _next = false;
        for (int i = 0; i < _pathFiles.Length; i++)
        {
            float _step = 100f / _pathFiles.Length;
            float _currentPercent = i * _step;

            _loading.setStatusBis(Path.GetFileName(_pathFiles[i]));
            StartCoroutine(addShape(_pathFiles[i], (percent) =>
            {
                ThreadDispatch.Instance().Enqueue(() =>
                {
                    _loading.set((int)(_currentPercent + _step * (percent / 100f)));
                });
            }, () =>
            {
                _next = true;
            }));
            yield return new WaitUntil(() => _next);
            _next = false;
        }

        SharedShapes.checkShapeIsOutside();

        _loading.endLoading();
        isWorking = false;
        GetComponent<ButtonSupervised>().setActive(false);
    }

    /// <summary>
    /// Imports a list of paths from drag and drop or the command line. Unlike the dialog
    /// coroutines, this one trims the list to the shape limit before the busy flag and the button
    /// are set, and it leaves the stored default folder unchanged.
    /// </summary>
    IEnumerator onFilesDropped(string[] pathFiles)
    {
        if (isWorking)
            yield break;

        /* PRO ONLY */
        if (SharedShapes._shapes.Count + pathFiles.Length >= BuildConfig.Free_maximumShapes)
        {
            SingletonUI<AlertUpgradeToPro>.instance.show();
            var newPath = new string[Math.Min(pathFiles.Length, BuildConfig.Free_maximumShapes + 1 - SharedShapes._shapes.Count)];
            Array.Copy(pathFiles, newPath, newPath.Length);
            pathFiles = newPath;
        }
        /* ************* */

        GetComponent<ButtonSupervised>().setActive(true);
        isWorking = true;

        _loading.init(1);
        bool _next = false;
        for (int i = 0; i < pathFiles.Length; i++)
        {
            float _step = 100f / pathFiles.Length;
            float _currentPercent = i * _step;

            _loading.setStatusBis(Path.GetFileName(pathFiles[i]));
            StartCoroutine(addShape(pathFiles[i], (percent) =>
            {
                ThreadDispatch.Instance().Enqueue(() =>
                {
                    _loading.set((int)(_currentPercent + _step * (percent / 100f)));
                });
            }, () =>
            {
                _next = true;
            }));
            yield return new WaitUntil(() => _next);
            _next = false;
        }

        SharedShapes.checkShapeIsOutside();

        _loading.endLoading();
        isWorking = false;
        GetComponent<ButtonSupervised>().setActive(false);
    }

    /// <summary>
    /// Reads one file on a background thread and, back on the main thread, turns each mesh it
    /// yields into a selectable scene object. The progress callback receives 0–100 for this file,
    /// and done runs once every mesh is registered and the history state has been added.
    /// </summary>
    IEnumerator addShape(string path, Action<float> progress, Action done)
    {
        if (string.IsNullOrEmpty(path))
            yield break;

        Mesh _mesh = new Mesh();
        // One vertex array and one index array per mesh: STL and OBJ give a single mesh, 3MF one
        // per build item. The worker thread replaces these lists and then sets _next; the
        // coroutine reads them only after it sees _next.
        List<Vector3[]> _readedVertices = new List<Vector3[]>();
        List<int[]> _readedTriangles = new List<int[]>();

        bool _next = false;
        // A file that cannot be read hands back one empty mesh, which gives the error alert below.
        ThreadStart _reading(Action read)
        {
            return () =>
            {
                try { read(); }
                catch (Exception)
                {
                    // Setting _next here too keeps the wait below from blocking forever when a
                    // reader throws before calling its done callback.
                    _readedVertices = new List<Vector3[]> { new Vector3[] { } };
                    _readedTriangles = new List<int[]> { new int[] { } };
                    _next = true;
                }
            };
        }

        if (Path.GetExtension(path).ToLower() == ".stl")
        {
            // Parsing runs on a new thread at highest priority, while this coroutine yields every
            // frame in the WaitUntil below until a reader's done callback or the catch in _reading
            // sets _next.
            new Thread(_reading(() =>
            {
                openStl(path, progress, (v, t) =>
                {
                    _readedVertices = new Vector3[][] { v }.ToList();
                    _readedTriangles = new int[][] { t }.ToList();
                    _next = true;
                });
            }))
            { Priority = ThreadPriority.Highest }.Start();
        }
        else if (Path.GetExtension(path).ToLower() == ".obj")
        {
            new Thread(_reading(() =>
            {
                openObj(path, progress, (v, t) =>
                {
                    _readedVertices = new Vector3[][] { v }.ToList();
                    _readedTriangles = new int[][] { t }.ToList();
                    _next = true;
                });
            }))
            { Priority = ThreadPriority.Highest }.Start();
        }
        else if (Path.GetExtension(path).ToLower() == ".3mf")
        {
            // The 3MF path is recorded in ProjectSave on the main thread before parsing starts,
            // and it stays set even if reading then fails.
            ProjectSave.Working_path_to_save = path;
            new Thread(_reading(() =>
            {
                open3mf(path, progress, (v, t) =>
                {
                    _readedVertices = v;
                    _readedTriangles = t;
                    _next = true;
                });
            }))
            { Priority = ThreadPriority.Highest }.Start();
        }
        else
        {
            // Any other extension reads nothing: the lists stay empty, no object is made and no
            // error is shown, but an empty history state is still added.
            _next = true;
        }

        yield return new WaitUntil(() => _next);

        List<string> _pathShapes = new List<string>();
        List<Mesh> _meshes = new List<Mesh>();

        int _limitForeach = _readedVertices.Count;
        // This second cap counts meshes rather than files: when this file's meshes would reach the
        // limit, only limit − loaded meshes are built. With a limit of 5 and 4 loaded, one STL
        // gives 4 + 1 ≥ 5, so the alert appears and that mesh is still added. A 3MF with 3 items
        // at 3 loaded builds 2.
        if (SharedShapes._shapes.Count + _readedVertices.Count >= BuildConfig.Free_maximumShapes)
        {
            SingletonUI<AlertUpgradeToPro>.instance.show();
            _limitForeach = BuildConfig.Free_maximumShapes - SharedShapes._shapes.Count;
        }

        for (int i = 0; i < _limitForeach; i++)
        {
            // An empty vertex array is what each reader hands back on failure, so it becomes an
            // error alert instead of an object.
            if (_readedVertices[i].Length != 0)
            {
                _mesh = new Mesh();
                // Past 32766 vertices the mesh switches to 32-bit indices; smaller meshes keep
                // Unity's default 16-bit format.
                if (_readedVertices[i].Length > 32766)
                {
                    _mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                }

                _mesh.vertices = _readedVertices[i];
                _mesh.triangles = _readedTriangles[i];

                // Normals are computed here because none of the readers keeps the normals stored
                // in the file.
                _mesh = NormalSolver.RecalculateNormals(_mesh, 60f);
                // The name records counts, and the second figure is the index count: a cube with 8
                // vertices and 12 triangles is named "v : 8 t : 36".
                _mesh.name = "v : " + _readedVertices[i].Length + " t : " + _readedTriangles[i].Length;

                GameObject _newGo = new GameObject();
                MeshRenderer _renderer = _newGo.AddComponent<MeshRenderer>();
                MeshFilter _meshFilter = _newGo.AddComponent<MeshFilter>();

                _renderer.material = Material_manager.getDefault();
                _meshFilter.mesh = BeautifyMesh.beautify(_mesh);

                _newGo.AddComponent<MeshCollider>();
                Button3D _b = _newGo.AddComponent<Button3D>();

                _newGo.AddComponent<MeshPivot>().RecalculateBounds();

                // VERIFY COLLISION NAME
                string _newPath = path;
                int _index = 1;
                // Keys must be unique in both dictionaries, so a path already loaded gets a
                // numbered suffix: opening a.stl twice gives the keys a.stl and a.stl(1), and a
                // third time gives a.stl(2).
                while (SharedShapes._shapes.ContainsKey(_newPath))
                {
                    _newPath = path + "(" + _index + ")";
                    _index++;
                }

                // This key identifies the shape in the Button3D callbacks, both SharedShapes
                // dictionaries, the file lister and the history entry.
                _b.setIdKey(_newPath);

                _b.onClick(delegate (string sPath)
                {
                    _sharedShapes.selectShapeWithHistory(sPath);
                });

                _b.onExit(delegate (string sPath)
                {
                    _sharedShapes.exitShape(sPath);
                });

                _b.onOver(delegate (string sPath)
                {
                    _sharedShapes.overShape(sPath);
                });

                // The mesh stored in _shapes is the one with recalculated normals, while the
                // MeshFilter holds the result of BeautifyMesh.beautify.
                SharedShapes._shapes.Add(_newPath, _mesh);
                SharedShapes._shapesGo.Add(_newPath, _newGo);

                _fileLister.addItem(_newPath);

                _pathShapes.Add(_newPath);
                _meshes.Add(_mesh);
            }
            else
            {
                SingletonUI<AlertGenerator>.instance.Generate("Error", "An error occured when trying to open " + Path.GetFileName(path), AlertGenerator.AlertType.ALERT);
            }
        }

        // One history state lists all meshes added from this file, and it is added even when no
        // mesh was built.
        SingletonUI<Historique>.instance.addState(HistoriqueState.GenerateAdd(_pathShapes.ToArray(), _meshes.ToArray(), null, null));

        done();
    }

    /// <summary>
    /// Parses an OBJ text file into one vertex array and one triangle index array, reporting
    /// progress from 1 to about 100. The file is read twice: first to count lines for progress,
    /// then to parse. Any parse error closes the reader and hands empty arrays to done.
    /// </summary>
    private void openObj(string path, Action<float> progress, Action<Vector3[], int[]> done)
    {
        if (string.IsNullOrEmpty(path))
            return;

        List<int> _listTriangle = new List<int>();

        string _lineType;
        bool _firstFace = true;
        int _facesOffset = 0;
        StreamReader _sr = new StreamReader(path);
        // This first line is consumed before the count starts, so _linesMax ends one below the
        // file's line count.
        string _line = _sr.ReadLine();
        List<Vector3> _currentV = new List<Vector3>();

        int _lineIterator = 0;
        int _linesMax = 0;
        try
        {
            while (_sr.ReadLine() != null)
            {
                _linesMax++;
            }

            _sr.Close();
            _sr = new StreamReader(path);
            _line = _sr.ReadLine();

            progress(1f);

            while (_line != null)
            {
                // Lines of two characters or fewer, blank ones included, are skipped; comments,
                // groups and material lines fall through the switch.
                if (_line.Length > 2)
                {
                    _lineType = _line.Substring(0, 1);
                    switch (_lineType)
                    {
                        case "v":
                            // Only "v " lines are taken as positions; "vn", "vt" and "vp" lines are
                            // skipped.
                            if (_line.Substring(1, 1) == " ")
                            {
                                // Doubled slashes become spaces and commas become decimal points
                                // before splitting, and the numbers are parsed with the invariant
                                // culture. Fields 1–3 are read as x, y and z and stored as (z, y,
                                // x), the same x–z swap the STL readers make.
                                string[] _v = _line.Replace("//", " ").Replace(',', '.').Trim().Split(' ');
                                double v1 = double.Parse(_v[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                                double v2 = double.Parse(_v[2], NumberStyles.Any, CultureInfo.InvariantCulture);
                                double v3 = double.Parse(_v[3], NumberStyles.Any, CultureInfo.InvariantCulture);
                                Vector3 _vector = new Vector3((float)v3, (float)v2, (float)v1);
                                _currentV.Add(_vector);
                            }
                            break;
                        case "f":
                            var curLine = _line.Substring(2, _line.Length - 2);
                            // Every "//normal" suffix is cut off up to the next space, so "1//4
                            // 2//5 3//6" becomes "1 2 3". Faces in "v/vt" or "v/vt/vn" form keep
                            // the part before the first "/".
                            int slashIndex = curLine.IndexOf("//", StringComparison.Ordinal);
                            while (slashIndex > -1)
                            {
                                int vertEnd = curLine.IndexOf(" ", slashIndex, StringComparison.Ordinal);
                                if (vertEnd < 0) vertEnd = curLine.Length;
                                curLine = curLine.Remove(slashIndex, vertEnd - slashIndex);
                                slashIndex = curLine.IndexOf("//", StringComparison.Ordinal);
                            }

                            string[] allFaces = curLine.Trim().Split(' ');
                            // A quad or larger polygon is cut into a fan of triangles from its
                            // first vertex. The second and third indices are swapped to reverse
                            // the winding.
                            for (int k = 2; k < allFaces.Length; k++)
                            {
                                // Worked example: "f 1 2 3 4" gives allFaces 1, 2, 3, 4; k = 2
                                // adds (1, 3, 2) and k = 3 adds (1, 4, 3). A token such as 7/3/5
                                // yields 7.
                                int index1 = int.Parse(allFaces[0].Split('/')[0]);
                                int index2 = int.Parse(allFaces[k].Split('/')[0]);
                                int index3 = int.Parse(allFaces[k - 1].Split('/')[0]);

                                // OBJ indices start at 1. The smallest index of the first triangle
                                // becomes the offset for all faces, so with the example above
                                // every index drops by 1, giving (0, 2, 1) and (0, 3, 2).
                                if (_firstFace)
                                {
                                    _facesOffset = Mathf.Min(index1, index2, index3);
                                    _firstFace = false;
                                }
                                _listTriangle.AddRange(new List<int>() {
                            index1 - _facesOffset,
                            index2 - _facesOffset,
                            index3 - _facesOffset
                        });
                            }
                            break;
                    }
                }

                _line = _sr.ReadLine();
                _lineIterator++;

                progress(1 + ((_lineIterator * 99) / _linesMax));
            }

            // The smallest remaining index is subtracted once more, so whenever there is a face
            // the lowest index in the result is 0.
            if (_listTriangle.Count() > 0)
            {
                int _min = _listTriangle.Min();
                for (int i = 0; i < _listTriangle.Count(); i++)
                {
                    _listTriangle[i] -= _min;
                }
            }
            _sr.Close();

            done(_currentV.ToArray(), _listTriangle.ToArray());
        }
        catch (Exception)
        {
            _sr.Close();
            done(new Vector3[] { }, new int[] { });
        }
    }

    /// <summary>
    /// Chooses the binary or the ASCII reader for an STL file. Binary STL has an 80-byte header, a
    /// 4-byte triangle count and 50 bytes per triangle, so the file counts as binary only when its
    /// length is exactly 84 + 50 × count; with 12 triangles that is 684 bytes. Any other length
    /// goes to the ASCII reader.
    /// </summary>
    private void openStl(string path, Action<float> progress, Action<Vector3[], int[]> done)
    {
        if (string.IsNullOrEmpty(path))
            return;

        Stream _file = new FileStream(path, FileMode.Open, FileAccess.Read);
        BinaryReader _binReader = new BinaryReader(_file);
        try
        {
            _binReader.ReadBytes(80);
            float trisCount = System.BitConverter.ToInt32(_binReader.ReadBytes(4), 0);
            float fileLength = _file.Length;

            // The stream is closed before the chosen reader reopens the file by its path.
            _file.Close();

            if (fileLength == 84 + trisCount * 50)
            {
                openBinaryStl(path, progress, done);
            }
            else
            {
                openAsciiStl(path, progress, done);
            }
        }
        catch (Exception)
        {
            _file.Close();
            done(new Vector3[] { }, new int[] { });
        }
    }
    /// <summary>
    /// Reads binary STL facets and merges identical corner positions into shared vertices. Progress
    /// runs from 1 to 81 over the facets, then from 81 to 100 while the vertex array is built.
    /// </summary>
    private void openBinaryStl(string path, Action<float> progress, Action<Vector3[], int[]> done)
    {
        if (string.IsNullOrEmpty(path))
            return;

        Dictionary<Vector3, int> _vertIndex = new Dictionary<Vector3, int>();
        List<int> _tris = new List<int>();
        int _vertCount = 0;

        Stream _file = new FileStream(path, FileMode.Open, FileAccess.Read);
        BinaryReader _binReader = new BinaryReader(_file);
        try
        {
            _binReader.ReadBytes(80);
            float trisCount = System.BitConverter.ToInt32(_binReader.ReadBytes(4), 0);

            progress(1f);

            for (int _i = 0; _i < trisCount; ++_i)
            {
                // In each 50-byte facet, bytes 0–11 hold the normal, which is ignored, bytes 12–47
                // hold the three corners as floats, and the last two bytes are skipped.
                // BitConverter reads the floats in the machine's byte order.
                byte[] tris = _binReader.ReadBytes(50);

                float v1 = System.BitConverter.ToSingle(new byte[] { tris[12], tris[13], tris[14], tris[15] }, 0);
                float v2 = System.BitConverter.ToSingle(new byte[] { tris[16], tris[17], tris[18], tris[19] }, 0);
                float v3 = System.BitConverter.ToSingle(new byte[] { tris[20], tris[21], tris[22], tris[23] }, 0);
                // Each corner is stored as (z, y, x), which swaps the file's x and z axes.
                Vector3 _v1 = new Vector3(v3, v2, v1);

                float v4 = System.BitConverter.ToSingle(new byte[] { tris[24], tris[25], tris[26], tris[27] }, 0);
                float v5 = System.BitConverter.ToSingle(new byte[] { tris[28], tris[29], tris[30], tris[31] }, 0);
                float v6 = System.BitConverter.ToSingle(new byte[] { tris[32], tris[33], tris[34], tris[35] }, 0);
                Vector3 _v2 = new Vector3(v6, v5, v4);

                float v7 = System.BitConverter.ToSingle(new byte[] { tris[36], tris[37], tris[38], tris[39] }, 0);
                float v8 = System.BitConverter.ToSingle(new byte[] { tris[40], tris[41], tris[42], tris[43] }, 0);
                float v9 = System.BitConverter.ToSingle(new byte[] { tris[44], tris[45], tris[46], tris[47] }, 0);
                Vector3 _v3 = new Vector3(v9, v8, v7);

                // Corners with exactly equal coordinates share one index. Indices are handed out
                // in order of first appearance, so two facets sharing an edge reuse two vertices.
                if (!_vertIndex.ContainsKey(_v1))
                {
                    _vertIndex[_v1] = _vertCount;
                    _vertCount++;
                }

                if (!_vertIndex.ContainsKey(_v2))
                {
                    _vertIndex[_v2] = _vertCount;
                    _vertCount++;
                }

                if (!_vertIndex.ContainsKey(_v3))
                {
                    _vertIndex[_v3] = _vertCount;
                    _vertCount++;
                }

                // Corners are emitted in the order 1, 3, 2 to reverse the winding. Swapping two
                // axes mirrors the geometry, and the reversed order keeps each face turned the
                // same way.
                int _indexV1 = _vertIndex[_v1];
                int _indexV2 = _vertIndex[_v3];
                int _indexV3 = _vertIndex[_v2];

                _tris.AddRange(new int[] { _indexV1, _indexV2, _indexV3 });

                progress(1 + 80f * _i / trisCount);
            }

            List<Vector3> _vertices = new List<Vector3>();
            int _index = 0;

            // Vertices are laid out by enumerating the dictionary, and each triangle index refers
            // to the order in which its key was first added.
            foreach (KeyValuePair<Vector3, int> _v in _vertIndex)
            {
                _vertices.Add(_v.Key);
                progress(81 + 19 * _index / _vertIndex.Count);
                _index++;
            }

            _file.Close();

            done(_vertices.ToArray(), _tris.ToArray());
        }
        catch (Exception)
        {
            done(new Vector3[] { }, new int[] { });
        }
    }

    /// <summary>
    /// Reads an ASCII STL line by line, keeping only vertex lines and merging equal positions as
    /// the binary reader does. Only lines with exactly three single-space-separated numbers after
    /// the keyword are used, and facet normals are never read.
    /// </summary>
    private void openAsciiStl(string path, Action<float> progress, Action<Vector3[], int[]> done)
    {
        if (string.IsNullOrEmpty(path))
            return;

        Dictionary<Vector3, int> _vertIndex = new Dictionary<Vector3, int>();
        List<int> _tris = new List<int>();

        // The whole file is read into memory first, so the line count is known for progress.
        string[] content = File.ReadLines(path).ToArray();
        string _line = "";
        string[] _words = new string[] { };

        float x = 0;
        float y = 0;
        float z = 0;

        int _vertCount = 0;

        Vector3[] _currentTriangle = new Vector3[3];
        int _iteratorVertices = 0;

        progress(1f);

        for (int i = 0; i < content.Length; i++)
        {
            _line = content[i].Trim();

            // The indent is trimmed first, and the keyword is compared in lower case.
            if (_line.Length > 6 && _line.Substring(0, 6).ToLower() == "vertex")
            {
                _line = _line.Replace("vertex", "").Trim();
                _words = _line.Split(' ');

                if (_words.Length == 3)
                {
                    // Coordinates are parsed with the invariant culture so a decimal point works
                    // on any system locale. A malformed number throws, and the caller hands back
                    // an empty mesh.
                    x = float.Parse(_words[0], CultureInfo.InvariantCulture);
                    y = float.Parse(_words[1], CultureInfo.InvariantCulture);
                    z = float.Parse(_words[2], CultureInfo.InvariantCulture);
                    Vector3 _v = new Vector3(z, y, x);

                    if (!_vertIndex.ContainsKey(_v))
                    {
                        _vertIndex[_v] = _vertCount;
                        _vertCount++;
                    }

                    _currentTriangle[_iteratorVertices] = _v;
                    _iteratorVertices++;

                    // A triangle is emitted only on the third consecutive vertex line. Any other
                    // line, such as "outer loop" or "endloop", resets the counter, so a loop with
                    // fewer than three vertices yields no face. As in the binary reader, x and z
                    // are swapped and the winding flipped.
                    if (_iteratorVertices == 3)
                    {
                        int _indexV1 = _vertIndex[_currentTriangle[0]];
                        int _indexV2 = _vertIndex[_currentTriangle[2]];
                        int _indexV3 = _vertIndex[_currentTriangle[1]];

                        _tris.AddRange(new int[] { _indexV1, _indexV2, _indexV3 });
                    }
                }
            }
            else
            {
                _iteratorVertices = 0;
            }

            progress(1 + 80 * i / content.Length);
        }

        List<Vector3> _vertices = new List<Vector3>();
        int _index = 0;

        foreach (KeyValuePair<Vector3, int> _v in _vertIndex)
        {
            _vertices.Add(_v.Key);
            progress(81 + 19 * _index / _vertIndex.Count);
            _index++;
        }

        done(_vertices.ToArray(), _tris.ToArray());
    }

    /// <summary>
    /// Reads a 3MF package, a zip whose 3dmodel.model XML lists mesh objects and the build items
    /// that place them. Each object's vertices and triangles are stored by id. Every build item
    /// then yields its own copy of that object's vertices, moved by the item's transform. The
    /// result holds one vertex array and one index array per item, grouped by object id.
    /// </summary>
    public static void open3mf(string path, Action<float> progress, Action<List<Vector3[]>, List<int[]>> done)
    {
        if (string.IsNullOrEmpty(path))
            return;

        Dictionary<string, int[]> _meshTriangles = new Dictionary<string, int[]>();
        Dictionary<string, Vector3[]> _meshVertex = new Dictionary<string, Vector3[]>();
        Dictionary<string, List<Matrix4x4>> _items = new Dictionary<string, List<Matrix4x4>>();

        using (ZipArchive _archive = new ZipArchive(new FileStream(path, FileMode.Open, FileAccess.Read)))
        {
            foreach (ZipArchiveEntry _entry in _archive.Entries)
            {
                using (Stream _stream = _entry.Open())
                {
                    // Only entries named 3dmodel.model are parsed, in whatever folder of the
                    // archive they sit; every other entry is opened and skipped.
                    if (Path.GetFileName(_entry.FullName) == "3dmodel.model")
                    {
                        progress(1f);
                        XmlDocument XMLReader = new XmlDocument();
                        // With no resolver set, external references such as a DTD are not fetched
                        // while the document loads.
                        XMLReader.XmlResolver = null;
                        XMLReader.Load(_stream);

                        // LOAD MESHES
                        XmlNodeList _listMesh = XMLReader.GetElementsByTagName("object");
                        float percentMade = 1f;
                        // Objects share 89 points of progress, half spent on each object's
                        // vertices and half on its triangles; items share the last 10, so progress
                        // ends near 100.
                        float step = 89f / _listMesh.Count;
                        foreach (XmlElement _mesh in _listMesh)
                        {
                            string _idMesh = _mesh.GetAttribute("id");
                            List<Vector3> _verticesMesh = new List<Vector3>();
                            List<int> _trianglesMesh = new List<int>();

                            XmlNodeList _listVertex = _mesh.GetElementsByTagName("vertex");
                            XmlNodeList _listTriangle = _mesh.GetElementsByTagName("triangle");

                            // Coordinates stay in the file's axes here; the axis swap happens only
                            // after the transforms are applied.
                            foreach (XmlElement _vertex in _listVertex)
                            {
                                percentMade += step / 2f / _listVertex.Count;
                                progress(percentMade);
                                Vector3 _v = new Vector3(
                                    float.Parse(_vertex.GetAttribute("x"), CultureInfo.InvariantCulture),
                                    float.Parse(_vertex.GetAttribute("y"), CultureInfo.InvariantCulture),
                                    float.Parse(_vertex.GetAttribute("z"), CultureInfo.InvariantCulture)
                                    );
                                _verticesMesh.Add(_v);
                            }

                            foreach (XmlElement _triangle in _listTriangle)
                            {
                                percentMade += step / 2f / _listTriangle.Count;
                                progress(percentMade);
                                int v1 = int.Parse(_triangle.GetAttribute("v1"), CultureInfo.InvariantCulture);
                                int v2 = int.Parse(_triangle.GetAttribute("v2"), CultureInfo.InvariantCulture);
                                int v3 = int.Parse(_triangle.GetAttribute("v3"), CultureInfo.InvariantCulture);

                                _trianglesMesh.AddRange(new List<int>() {
                                        v1,
                                        v2,
                                        v3
                                    });
                            }

                            // A later object with the same id replaces the earlier one.
                            _meshTriangles[_idMesh] = _trianglesMesh.ToArray();
                            _meshVertex[_idMesh] = _verticesMesh.ToArray();
                        }

                        // LOAD ITEMS
                        XmlNodeList _listItems = ((XmlElement)XMLReader.GetElementsByTagName("build")[0]).GetElementsByTagName("item");
                        step = 10f / _listItems.Count;
                        foreach (XmlElement _item in _listItems)
                        {
                            percentMade += step;
                            progress(percentMade);
                            string _newIdMesh = _item.GetAttribute("objectid");
                            string _newTransform = _item.GetAttribute("transform");

                            // Several items may name one object, and each adds a transform, so the
                            // object appears once per item.
                            if (!_items.ContainsKey(_newIdMesh))
                            {
                                _items[_newIdMesh] = new List<Matrix4x4>();
                            }

                            if (!string.IsNullOrEmpty(_newTransform))
                            {
                                string[] _transformDatas = _newTransform.Trim().Split(' ');
                                // The twelve values fill the three columns of the linear part and
                                // a fourth column holding the translation, with 0, 0, 0, 1 as the
                                // bottom row. For "1 0 0 0 1 0 0 0 1 10 0 0", the vertex (1, 2, 3)
                                // becomes (11, 2, 3).
                                if (_transformDatas.Length == 12)
                                {
                                    // PARSE MATRIX 

                                    float m0 = float.Parse(_transformDatas[0], CultureInfo.InvariantCulture);
                                    float m1 = float.Parse(_transformDatas[1], CultureInfo.InvariantCulture);
                                    float m2 = float.Parse(_transformDatas[2], CultureInfo.InvariantCulture);
                                    float m3 = float.Parse(_transformDatas[3], CultureInfo.InvariantCulture);
                                    float m4 = float.Parse(_transformDatas[4], CultureInfo.InvariantCulture);
                                    float m5 = float.Parse(_transformDatas[5], CultureInfo.InvariantCulture);
                                    float m6 = float.Parse(_transformDatas[6], CultureInfo.InvariantCulture);
                                    float m7 = float.Parse(_transformDatas[7], CultureInfo.InvariantCulture);
                                    float m8 = float.Parse(_transformDatas[8], CultureInfo.InvariantCulture);
                                    float m9 = float.Parse(_transformDatas[9], CultureInfo.InvariantCulture);
                                    float m10 = float.Parse(_transformDatas[10], CultureInfo.InvariantCulture);
                                    float m11 = float.Parse(_transformDatas[11], CultureInfo.InvariantCulture);

                                    Vector4 _v0 = new Vector4(m0, m1, m2, 0f);
                                    Vector4 _v1 = new Vector4(m3, m4, m5, 0f);
                                    Vector4 _v2 = new Vector4(m6, m7, m8, 0f);
                                    Vector4 _v3 = new Vector4(m9, m10, m11, 1f);

                                    Matrix4x4 _newMat = Matrix4x4.zero;
                                    _newMat.SetColumn(0, _v0);
                                    _newMat.SetColumn(1, _v1);
                                    _newMat.SetColumn(2, _v2);
                                    _newMat.SetColumn(3, _v3);

                                    _items[_newIdMesh].Add(_newMat);
                                }
                                else
                                {
                                    // A transform with any other count of values, or with none at
                                    // all, places the object unchanged.
                                    _items[_newIdMesh].Add(Matrix4x4.identity);
                                }
                            }
                            else
                            {
                                _items[_newIdMesh].Add(Matrix4x4.identity);
                            }
                        }
                    }
                }
            }
        }

        List<Vector3[]> _newVertices = new List<Vector3[]>();
        List<int[]> _newTriangles = new List<int[]>();
        foreach (KeyValuePair<string, List<Matrix4x4>> _pair in _items)
        {
            string _newIdMesh = _pair.Key;

            // FOR EVERY TRANSFORM
            for (int i = 0; i < _pair.Value.Count; i++)
            {
                // A fresh array per item keeps the object's stored vertices unmoved for the next
                // item.
                Vector3[] _newVerticesMesh = new Vector3[_meshVertex[_newIdMesh].Length];
                Matrix4x4 _currentMat = _pair.Value[i];
                for (int j = 0; j < _newVerticesMesh.Length; j++)
                {
                    Vector3 _currentVertex = _meshVertex[_newIdMesh][j];
                    _newVerticesMesh[j] = new Vector3(_currentVertex.x, _currentVertex.y, _currentVertex.z);
                    _newVerticesMesh[j] = _currentMat.MultiplyPoint3x4(_newVerticesMesh[j]);
                }

                // The file's axes become the program's (x and z swapped, winding flipped), as in
                // the STL and OBJ readers.
                _newVertices.Add(MeshOp.UnityToStandardRepere(_newVerticesMesh));
                _newTriangles.Add(MeshOp.reverseNormals(_meshTriangles[_newIdMesh]));
            }
        }

        // done gets one entry per build item. An archive without 3dmodel.model yields empty lists,
        // so addShape builds nothing and shows no error.
        done(_newVertices, _newTriangles);
    }
}
