using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Side list of loaded shapes keyed by the same path strings used as keys in SharedShapes._shapes
/// and _shapesGo; every list entry must have a matching entry there or the click and show/hide
/// handlers throw.
/// </summary>
public class FileLister : MonoBehaviour
{
	public GameObject _mainContainer;
	public GameObject _itemContainer;
	public GameObject _prefabLineFile;

	public SharedShapes _sharedShapes;
	
	public Button _action_fall;
	public Button _action_duplicate;
	public Button _action_join;
	public Button _action_remove;
	public Button _action_sortBS;
	public Button _action_sortSB;

	private Dictionary<string, GameObject> _listItems;

	/// <summary>
	/// Initializations
	/// </summary>
	void Start()
	{
		// Created in Start, so addItem called before this object has started would hit a null
		// dictionary.
		_listItems = new Dictionary<string, GameObject>();
		_mainContainer.SetActive(false);

		//Adding button listener
		_action_fall.onClick.AddListener(fallItem);
		_action_duplicate.onClick.AddListener(duplicateItem);
		_action_join.onClick.AddListener(joinItem);
		_action_remove.onClick.AddListener(() => { removeItem(); });
		_action_sortBS.onClick.AddListener(() => { sortList("BS"); });
		_action_sortSB.onClick.AddListener(() => { sortList("SB"); });

	}

	void Update()
	{

	}

	/// <summary>
	/// Add an item in the list
	/// </summary>
	public void addItem(string path)
	{
		//We open the window when it's the first one added
		if (_listItems.Count == 0)
		{
			_mainContainer.SetActive(true);
		}
		//Create new prefab with script
		GameObject go = Instantiate(_prefabLineFile, new Vector3(0, 0, 0), Quaternion.identity);

		//Set name
		go.GetComponentInChildren<FileItem>().setFileName(Path.GetFileName(path));

		//Set actions
		//Clicked
		go.GetComponentInChildren<FileItem>().onItemClicked(() =>
		{
			if (ShortcutListenner.shiftDown())
			{
				_sharedShapes.selectRangeShape(path);
			}
			else
			{
				_sharedShapes.selectShapeWithHistory(path, false);
			}
		});
		//Displayed
		go.GetComponentInChildren<FileItem>().onItemShowClicked(() =>
		{
			// The show button is the one displayed while the shape is shown (initialiseHided
			// displays the hide button for a hidden one), so a click on it hides the shape and the
			// hide button's shows it. Both clear gizmos and selection because a hidden shape must
			// not stay selected.
			SharedShapes._shapesGo[path].SetActive(false);
			SharedShapes.clearShapesGuizmo();
			SharedShapes.clearShapesUIGizmo();
			unSelectAllItems();
		});
		//Hide
		go.GetComponentInChildren<FileItem>().onItemHideClicked(() =>
		{
			SharedShapes._shapesGo[path].SetActive(true);
			SharedShapes.clearShapesGuizmo();
			SharedShapes.clearShapesUIGizmo();
			unSelectAllItems();
		});
		// Mirrors a shape that is already hidden, so the row starts in its hidden state instead of
		// showing it as visible.
		if (!SharedShapes._shapesGo[path].activeSelf)
			go.GetComponentInChildren<FileItem>().initialiseHided();

		//Set reference in list
		_listItems.Add(path, go);

		//Rename gameobject
		go.transform.name = "li_" + Path.GetFileName(path);

		//Set parent
		go.transform.parent = _itemContainer.transform;
		// Reparenting under a UI container can leave a scaled localScale, so it is reset to 1.
		go.transform.localScale = new Vector3(1, 1, 1);

	}

	/// <summary>
	/// Unselect all items from the list
	/// </summary>
	public void unSelectAllItems()
	{
		foreach(var item in _listItems)
		{
			item.Value.GetComponentInChildren<FileItem>().unSelect();
		}
	}

	/// <summary>
	/// select an item from the list
	/// </summary>
	public void selectItem(string path, bool multiple)
	{
		//Unselect currents
		if (!multiple)
		{
			unSelectAllItems();
		}

		//select
		_listItems[path].GetComponentInChildren<FileItem>().select();
	}

	/// <summary>
	/// un select an item from the list
	/// </summary>
	public void unselectItem(string path, bool multiple)
	{
		//Unselect currents
		if (!multiple)
		{
			unSelectAllItems();
		}

		//select
		_listItems[path].GetComponentInChildren<FileItem>().unSelect();
	}

	/// <summary>
	/// Return list of ui lines
	/// </summary>
	public Dictionary<string, GameObject> getUIList()
	{
		return _listItems;
	}


	/// <summary>
	/// Fall shape to 0 y
	/// </summary>
	public void fallItem()
	{
		if (SharedShapes.getCurrentShape() == null)
			return;

		Tuple<Vector3, Vector3> oldGizmoUISettings = SingletonUI<GuizmoUIPositionManager>.instance.getValues();
		//Compute bounding box
		Vector3 min_pos = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 max_pos = new Vector3(float.MinValue, float.MinValue, float.MinValue);

		// Bounds are taken over world-space vertices (rotation then translation, scale ignored) of
		// every selected shape, so the whole selection moves as one block.
		for (int i=0; i<SharedShapes.countSelectedShape();i++)
		{
			Vector3[] vertices = SharedShapes.getCurrentShape()[i].vertices;
			Vector3 pos = SharedShapes.getCurrentShapeGo()[i].transform.position;
			Quaternion rot = SharedShapes.getCurrentShapeGo()[i].transform.rotation;

			Vector3 v = Vector3.zero;
			for (int j = 0; j < vertices.Length; j++)
			{
				v = vertices[j];
				v = rot * v;
				v = v + pos;

				min_pos.x =  v.x < min_pos.x ? v.x : min_pos.x;
				min_pos.y = v.y < min_pos.y ? v.y : min_pos.y;
				min_pos.z = v.z < min_pos.z ? v.z : min_pos.z;

				max_pos.x = v.x > max_pos.x ? v.x : max_pos.x;
				// max_pos.y is not tracked because only the bottom is snapped to the bed.
				max_pos.z = v.z > max_pos.z ? v.z : max_pos.z;
			}
		}

		Vector3 forMove = Vector3.zero;
		// The bed floor sits at -height/2; for a 200 mm printer and lowest vertex at -80,
		// forMove.y = -100 - (-80) = -20.
		forMove.y = -OptionsManager._printerHeight/2 - min_pos.y;

		//Check supplementRight
		if (max_pos.x > (OptionsManager._printerWidth / 2) || min_pos.x < (-OptionsManager._printerWidth / 2))
		{
			// When the block sticks out on a side, it is pushed back by the side farther from the
			// centre; for width 200 and x range 90..130, forMove.x = 100 - 130 = -30. A block
			// wider than the bed still overhangs one side.
			if(System.Math.Abs(max_pos.x) > System.Math.Abs(min_pos.x))
			{
				forMove.x = (OptionsManager._printerWidth / 2) - max_pos.x;
			}
			else
			{
				forMove.x = (-OptionsManager._printerWidth / 2) - min_pos.x;
			}
		}
		if (max_pos.z > OptionsManager._printerDepth / 2 || min_pos.z < -OptionsManager._printerDepth / 2)
		{
			if (System.Math.Abs(max_pos.z) > System.Math.Abs(min_pos.z))
			{
				forMove.z = (OptionsManager._printerDepth / 2) - max_pos.z;
			}
			else
			{
				forMove.z = (-OptionsManager._printerDepth / 2) - min_pos.z;
			}
		}

		//Compute methods

		List<string> shapeNames = new List<string>();
		List<Vector3> shapePositions = new List<Vector3>();
		List<Vector3> shapePositionsChanged = new List<Vector3>();

		for (int i = 0; i < SharedShapes.countSelectedShape(); i++)
		{
			shapeNames.Add(SharedShapes.getCurrentShapeName()[i]);
			shapePositions.Add(SharedShapes.getCurrentShapeGo()[i].transform.position);
			SharedShapes.getCurrentShapeGo()[i].transform.position += forMove;
			shapePositionsChanged.Add(SharedShapes.getCurrentShapeGo()[i].transform.position);
		}

		Vector3 gizmoBefore = SharedShapes.getGizmoPosition();
		SharedShapes.updateGizmoPosition(SharedShapes.getGizmoPosition() + forMove);
		// Read after the gizmo is moved, when the panel shows the fallen position.
		Tuple<Vector3, Vector3> newGizmoUISettings = SingletonUI<GuizmoUIPositionManager>.instance.getValues();

		//History
		SingletonUI<Historique>.instance.addState(HistoriqueState.GenerateMoveRotate(shapeNames.ToArray(), shapePositions.ToArray(), shapePositionsChanged.ToArray(), null, null,
			gizmoBefore, SharedShapes.getGizmoPosition(), oldGizmoUISettings.Item1, oldGizmoUISettings.Item2, newGizmoUISettings.Item1, newGizmoUISettings.Item2));

	}

	/// <summary>
	/// Duplicate item
	/// </summary>
	public void duplicateItem()
	{
		if (SharedShapes.countSelectedShape() == 0)
			return;

		//Check if we have not reached our maximum object
		int itemToDuplicate = SharedShapes.countSelectedShape();
		// Reaching the free limit exactly also triggers the alert; for limit 10, 8 shapes and 3
		// selected, only 2 copies are made.
		if (SharedShapes._shapes.Count + SharedShapes.countSelectedShape() >= BuildConfig.Free_maximumShapes)
		{
			//Show alert to upgrade
			SingletonUI<AlertUpgradeToPro>.instance.show();
			itemToDuplicate = BuildConfig.Free_maximumShapes - SharedShapes._shapes.Count;
		}

		string[] lst_names = SharedShapes.getCurrentShapeName();
		List<string> newItemsName = new List<string>();

		Tuple<Vector3, Vector3> minMax = SharedShapes.getCurrentShapeMinMax();

		// Copies follow the order of the current selection, so the first itemToDuplicate selected
		// shapes are duplicated.
		for (int i = 0; i < itemToDuplicate; i++)
		{
			if (SharedShapes.getCurrentShape() == null)
				return;

			//Create a mesh
			Mesh newMesh = new Mesh();

			//Large meshes need 32 bit indices
			if (SharedShapes.getCurrentShape()[i].vertices.Length > 32767 - 1)
				newMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;

			//Store vertices
			Vector3[] vertices = SharedShapes.getCurrentShape()[i].vertices;
			int[] triangles = SharedShapes.getCurrentShape()[i].triangles;

			//Set it
			newMesh.vertices = vertices;
			newMesh.triangles = triangles;
			newMesh.RecalculateNormals();

			//Create object
			GameObject go = new GameObject();

			//Add renderer
			MeshRenderer render = go.AddComponent<MeshRenderer>();
			MeshFilter mesh_filter = go.AddComponent<MeshFilter>();

			//apply material and set mesh
			render.material = Material_manager.getDefault();
			mesh_filter.mesh = BeautifyMesh.beautify(newMesh, true);

			//Add a collider
			go.AddComponent<MeshCollider>();

			Button3D button = go.AddComponent<Button3D>();

			//Add script mesh pivot
			go.AddComponent<MeshPivot>().RecalculateBounds();

			//Set position and rotation
			Vector3 pos = SharedShapes.getCurrentShapeGo()[i].transform.position;
			Quaternion rot = SharedShapes.getCurrentShapeGo()[i].transform.rotation;
			// Each copy is lifted by 1.2 times the selection height so it does not overlap its
			// source.
			pos.y += 1.20f*(minMax.Item2.y-minMax.Item1.y);

			go.transform.position = pos;
			go.transform.rotation = rot;


			//Create id
			// A new GUID makes the key unique even when the same shape is copied repeatedly.
			string filepath = System.Guid.NewGuid().ToString() + "/duplicated";
			//Set the button
			button.setIdKey(filepath);
			button.onClick((string sPath) => {
				//Select the object
				_sharedShapes.selectShapeWithHistory(sPath, false); });
			button.onExit((string sPath)=>
			{
				_sharedShapes.exitShape(sPath);
			});
			button.onOver((string sPath) =>
			{
				_sharedShapes.overShape(sPath);
			});


			//Add to list
			SharedShapes._shapesGo.Add(filepath, go);

			//Add mesh found
			SharedShapes._shapes.Add(filepath, newMesh);

			// Must follow the additions to SharedShapes because addItem reads _shapesGo for this
			// key.
			addItem(filepath);
			newItemsName.Add(filepath);

		}

		//Prepare for selection
		SharedShapes.clearShapesGuizmo();
		SharedShapes.clearShapesOutlines(false);
		//Unselect all files item on the left
		unSelectAllItems();

		foreach (string shapeName in newItemsName)
		{
			_sharedShapes.selectShape(shapeName, true);
			//Not clean..
			_sharedShapes.overShape(shapeName);
		}

		//Adding to history
		if (newItemsName.Count > 0)
		{
			SharedShapes.updateGizmoPosition(SharedShapes._currentGizmoTranslate.Gizmo.Transform.Position3D);
			// The selection state is pushed before the add state so undoing the add can restore
			// the prior selection.
			SingletonUI<Historique>.instance.addState(HistoriqueState.GenerateSelection(lst_names, newItemsName.ToArray()));
			SingletonUI<Historique>.instance.addState(HistoriqueState.GenerateAdd(newItemsName.ToArray(), SharedShapes.getCurrentShape(), SharedShapes.getCurrentShapePositions(), SharedShapes.getCurrentShapeRotation()));
		}

	}

	/// <summary>
	/// Duplicate specific item
	/// </summary>
	public void duplicatedSpecifique(string[] shapesToDuplicate)
	{
		// Null or empty input does nothing; otherwise the selection is replaced by exactly the
		// given shapes before duplicating.
		if (shapesToDuplicate != null && shapesToDuplicate.Length > 0)
		{
			SharedShapes.clearShapesOutlines(false);
			SharedShapes.clearShapesGuizmo();
			SharedShapes.clearShapesUIGizmo();
			//Unselect all files item on the left
			unSelectAllItems();
			//To duplicate only those given
			foreach(string shape in shapesToDuplicate)
			{
				_sharedShapes.selectShape(shape, true);
			}
			duplicateItem();
		}
	}

	/// <summary>
	/// Join selected object into one shape
	/// </summary>
	public void joinItem()
	{
		if (SharedShapes.countSelectedShape()  <= 0)
			return;

		//Create a mesh
		Mesh joinedMesh =  new Mesh();

		//Store vertices
		Vector3[] vertices = new Vector3[0];
		int[] triangles = new int[0];

		//Create NEW name
		string filepath = System.Guid.NewGuid() + "/" + Path.GetFileName( SharedShapes.getCurrentShapeName()[0]);	


		//History - Save past position and name
		string[] shapesToJoinedNames = SharedShapes.getCurrentShapeName();
		// Captured before removeItem clears the selection and destroys the sources, so undo can
		// rebuild them.
		Mesh[] shapesToJoinedMesh = SharedShapes.getCurrentShape();
		Vector3[] shapesToJoinedPositions = SharedShapes.getCurrentShapePositions();
		Quaternion[] shapesToJoinedrotation = SharedShapes.getCurrentShapeRotation();

		//Parse path to find shape to join
		for(int i = 0; i<SharedShapes.countSelectedShape();i++) 
		{
			//Backup vertices and trianbles
			Vector3[] objvertices = SharedShapes.getCurrentShape()[i].vertices;
			int[] objtriangles = SharedShapes.getCurrentShape()[i].triangles;

			//Get their position
			Vector3 pos = SharedShapes.getCurrentShapeGo()[i].transform.position;
			Quaternion rot = SharedShapes.getCurrentShapeGo()[i].transform.rotation;

			// Vertices are baked into world space so the merged mesh can sit at the origin with
			// identity rotation.
			if (pos != Vector3.zero || rot != Quaternion.identity)
			{
				for (int v = 0; v < objvertices.Length; v++)
				{
					objvertices[v] = rot * objvertices[v];
					objvertices[v] += pos;

				}
			}


			//Join it
			Tuple<Vector3[], int[]> res = MeshOp.mergeMesh(vertices, triangles, objvertices, objtriangles);
			vertices = res.Item1;
			triangles = res.Item2;
		}


		//Large meshes need 32 bit indices
		if (vertices.Length > 32767 - 1)
			joinedMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;

		//Build the wole mesh at once - using list is longer
		joinedMesh.vertices = vertices;
		joinedMesh.triangles = triangles;
		joinedMesh.RecalculateNormals();

		//Create object
		GameObject go = new GameObject();

		//Add renderer
		MeshRenderer render = go.AddComponent<MeshRenderer>();
		MeshFilter mesh_filter = go.AddComponent<MeshFilter>();

		//apply material and set mesh
		render.material = Material_manager.getDefault();
		mesh_filter.mesh = BeautifyMesh.beautify(joinedMesh, true);

		//Add a collider
		go.AddComponent<MeshCollider>();

		Button3D button = go.AddComponent<Button3D>();

		//Add script mesh pivot
		go.AddComponent<MeshPivot>().RecalculateBounds();

		//Set position and rotation
		go.transform.position = Vector3.zero;
		
		//Might want to destroy the otherone to release some memory
		removeItem(false);

		//Set the button
		button.setIdKey(filepath);
		button.onClick((string sPath) => {
			//Select the object
			_sharedShapes.selectShapeWithHistory(sPath, false);
		});
		button.onExit((string sPath) => {
			_sharedShapes.exitShape(sPath);
		});
		button.onOver((string sPath) => {
			_sharedShapes.overShape(sPath);
		});


		//Add to list
		SharedShapes._shapes.Add(filepath, joinedMesh);
		SharedShapes._shapesGo.Add(filepath, go);

		//Add Item in UI
		addItem(filepath);

		//Prepare for selection
		SharedShapes.clearShapesGuizmo();
		SharedShapes.clearShapesOutlines(false);
		//Unselect all files item on the left
		unSelectAllItems();

		//Select
		_sharedShapes.selectShape(filepath,true);
		_sharedShapes.overShape(filepath);


		SharedShapes.updateGizmoPosition(SharedShapes._currentGizmoTranslate.Gizmo.Transform.Position3D);
		SingletonUI<Historique>.instance.addState(HistoriqueState.GenerateJoin(shapesToJoinedNames, shapesToJoinedMesh,
			shapesToJoinedPositions, shapesToJoinedrotation,
			filepath, joinedMesh, go.transform.position,go.transform.rotation, SharedShapes._currentGizmoTranslate.Gizmo.Transform.Position3D));

	}

	/// <summary>
	/// Remove an item from current list
	/// </summary>
	public void removeItem(bool storeHistorique = true)
	{
		//History 
		List<string> shapesToHistoryName = new List<string>();
		List<Mesh> shapesToHistoryMesh = new List<Mesh>();
		List<Vector3> shapesToHistoryPositions = new List<Vector3>();
		List<Quaternion> shapesToHistoryRotation = new List<Quaternion>();

		foreach (string filepath in SharedShapes.getCurrentShapeName())
		{
			//Store values for history if required
			shapesToHistoryName.Add(filepath);
			shapesToHistoryMesh.Add( SharedShapes._shapes[filepath]);
			shapesToHistoryPositions.Add(SharedShapes._shapesGo[filepath].transform.position);
			shapesToHistoryRotation.Add(SharedShapes._shapesGo[filepath].transform.rotation);

			//Remove from shapes
			Destroy(SharedShapes._shapesGo[filepath]);
			Destroy(_listItems[filepath]);

			//Remove lists
			SharedShapes._shapes.Remove(filepath);
			SharedShapes._shapesGo.Remove(filepath);
			_listItems.Remove(filepath);
		}

		SharedShapes.clearShapesOutlines(false);
		SharedShapes.clearShapesGuizmo();
		SharedShapes.clearShapesUIGizmo();



		//Unselect all files item on the left
		unSelectAllItems();


		//History
		if (storeHistorique)
		{
			SingletonUI<Historique>.instance.addState(HistoriqueState.GenerateRemove(shapesToHistoryName.ToArray(),shapesToHistoryMesh.ToArray(),
				shapesToHistoryPositions.ToArray(),shapesToHistoryRotation.ToArray()));
		}
	}

	/// <summary>
	/// Sort item list
	/// </summary>
	private void sortList(string sortType)
	{
		// Volumes are computed for every shape before any list row is destroyed.
		Dictionary<string, float> unsort_list = new Dictionary<string, float>();

		//Build unsort list
		foreach (var item in SharedShapes._shapes)
		{
			unsort_list[item.Key] = DensityDisplay.VolumeOfMesh(item.Value.vertices, item.Value.triangles);
		}

		Dictionary<string, float> sort_list;

		//Remove all generated items
		foreach (var item in SharedShapes._shapes)
		{
			Destroy(_listItems[item.Key]);
			_listItems.Remove(item.Key);
		}

		SharedShapes.clearShapesOutlines(false);
		SharedShapes.clearShapesGuizmo();
		SharedShapes.clearShapesUIGizmo();
		//Unselect all files item on the left
		unSelectAllItems();

		//Sorting
		if (sortType == "SB")
		{
			// SB orders small to big, BS big to small; rows are rebuilt in the order returned by
			// ToDictionary.
			sort_list = unsort_list.OrderBy(item => item.Value)
									.ToDictionary(item => item.Key, item => item.Value);
		}
		else if (sortType == "BS")
		{
			sort_list = unsort_list.OrderByDescending(item => item.Value)
									.ToDictionary(item => item.Key, item => item.Value);
		}
		else
		{
			sort_list = unsort_list;
		}


		foreach (var item in sort_list)
		{
			addItem(item.Key);
		}


	}

}
