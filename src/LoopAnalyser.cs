/*
 * Sorts closed edge loops by nesting depth, then either splices each hole into the loop around it
 * (link) or records it as that loop's hole (findHoles). buildTree peels off, pass by pass, the
 * loops not inside any other remaining loop, so level 0 holds the outermost loops. Both public
 * walks read the tree two levels at a time, with the lower level as outlines and the upper as
 * their holes. Containment and bridge choice use a trapezoidation scan in the x/z plane.
 */
using System.Collections.Generic;
using UnityEngine;
using zennerel;
using mattatz.Triangulation2DSystem;
using System;
using System.Linq;
using System.Text;

public class LoopAnalyser
{

	/// <summary>
	/// Groups loops by nesting level; currentEtage is a cursor that add and addRange write at and
	/// getEtage and getPair read from, so it must be placed with goUp, goDown or goRoot first.
	/// </summary>
	private class LoopTree
	{
		private int currentEtage;
		private Dictionary<int, List<Loop>> tree;

		public LoopTree ()
		{
			currentEtage = 0;
			tree = new Dictionary<int, List<Loop>> ();
		}

		public void goUp ()
		{
			currentEtage ++;
		}

		public void add (Loop l) {
			List<Loop> ll = null;
			if (!tree.TryGetValue (currentEtage, out ll)) {
				tree [currentEtage] = new List<Loop> ();
			}
			tree [currentEtage].Add (l);
		}

		public void addRange (Loop[] l) {
			List<Loop> ll = null;
			if (!tree.TryGetValue (currentEtage, out ll)) {
				tree [currentEtage] = new List<Loop> ();
			}
			tree [currentEtage].AddRange (l);
		}

		public void goDown () {
			currentEtage--;
		}

		public void goRoot () {
			currentEtage = 0;
		}

		public List<Loop> getEtage () {
			List<Loop> res = null;
			tree.TryGetValue (currentEtage, out res);
			return res;
		}

		/// <summary>
		/// Returns the current level and the next one, moving the cursor past each level found, so
		/// successive calls from the root yield levels (0,1), then (2,3), and so on. A missing
		/// upper level gives a one-list result, and an empty result means the cursor is past the
		/// last level.
		/// </summary>
		public List<List<Loop>> getPair () {
			List<List<Loop>> res = new List<List<Loop>> ();
			List<Loop> ll1 = null;
			if (tree.TryGetValue (currentEtage, out ll1)) {
				res.Add (ll1);
				goUp ();
			}

			List<Loop> ll2 = null;
			if (tree.TryGetValue (currentEtage, out ll2)) {
				res.Add (ll2);
				goUp ();
			}
			return res;
		}

		public void print () {
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<int, List<Loop>> kvp in tree){
				sb.Append (kvp.Key + " => ");
				List<Loop> ll = kvp.Value;
				for (int i = 0; i < ll.Count; i++) {
					sb.Append (ll[i]._key + " , ");
				}
				sb.Append ("\n");
			}
			Debug.Log (sb);
		}
	}

	/// <summary>
	/// A loop of edges keyed by its position in the input list; _holes stays null until addHole is
	/// first called.
	/// </summary>
	public class Loop {
		public List<Edge> _edges;
		public List<Loop> _holes;
		public int _key;

		public Loop(List<Edge> edges, int key) {
			this._edges = edges;
			this._key = key;
		}

		public void addHole (Loop l) {
			if (this._holes == null) {
				this._holes = new List<Loop> ();
			}
			this._holes.Add (l);
		}

		/// <summary>
		/// Counts this loop as inside parent when a scan of the parent's trapezoidation from this
		/// loop's first vertex finds points on both sides of it in x. Only that one vertex is
		/// tested, and an empty loop on either side gives false.
		/// </summary>
		public bool isInside(Loop parent) {
			if (this._edges.Count == 0 || parent._edges.Count == 0) return false;

			Trapezoidation parentTrapezoid = new Trapezoidation (parent._edges);
			parentTrapezoid.sortByY ();

			Point p = new Point();
			p.Coord = this._edges.First ().Coord1;
			Point[] pp = parentTrapezoid.scanFrom (p);

			bool right = false;
			bool left = false;
			for (int i = 0; i < pp.Length; i++) {
				if (pp [i].Coord.x < p.Coord.x) {
					left = true;
				}
				if (pp [i].Coord.x > p.Coord.x) {
					right = true;
				}
			}

			return right && left;
		}

		/// <summary>
		/// Scans from the start of the child's last edge and, among this loop's edges attached to
		/// the scan hits, keeps the endpoint nearest that point in x/z. Returns that edge's index,
		/// with isP1 true when the nearest end is Coord1; ties keep the first one found. Gives -1
		/// when either loop is empty or the scan finds nothing.
		/// </summary>
		public int getLink (Loop child, out bool isP1) {
			if (this._edges.Count == 0 || child._edges.Count == 0) {
				isP1 = false;
				return -1;
			}
			Trapezoidation parentTrapezoid = new Trapezoidation (this._edges);
			parentTrapezoid.sortByY ();

			int index = -1;

			Point point = new Point ();
			point.Coord = child._edges.Last ().Coord1;
			Point[] ppClosest = parentTrapezoid.scanFrom (point);


			float distToEdgeMin = float.MaxValue;
			isP1 = false;
			if (ppClosest.Length == 0) {
				return index;
			} else {
				for (int i = 0; i < ppClosest.Length; i++) {
					int[] ei = ppClosest [i].EdgeIndex.ToArray ();
					for (int j = 0; j < ei.Length; j++) {
						Vector2 referenceVertice = new Vector2 (point.Coord.x, point.Coord.z);
						Vector2 v1 = new Vector2 (_edges [ei [j]].Coord1.x, _edges [ei [j]].Coord1.z);
						Vector2 v2 = new Vector2 (_edges [ei [j]].Coord2.x, _edges [ei [j]].Coord2.z);

						float v1Dist = Vector2.Distance (referenceVertice, v1);
						float v2Dist = Vector2.Distance (referenceVertice, v2);

						if (distToEdgeMin > v1Dist) {
							distToEdgeMin = v1Dist;
							index = ei [j];
							isP1 = true;
						}
						if (distToEdgeMin > v2Dist) {
							distToEdgeMin = v2Dist;
							index = ei [j];
							isP1 = false;
						}

					}

				}
			}
			return index;
		}

		/// <summary>
		/// Puts each edge's first end into a 2D point by moving z into y and setting z to 0,
		/// keeping P1 as the vertex index.
		/// </summary>
		public List<Point> toPoints () {
			List<Point> points = new List<Point> ();
			for (int i = 0; i < this._edges.Count; i++) {
				Point p = new Point ();
				p.Coord = new Vector3 (this._edges[i].Coord1.x, this._edges[i].Coord1.z, 0);
				p.VerticeIndex = this._edges [i].P1;

				points.Add (p);
			}	
			return points;
		}

		public void draw (string name) {
			GameObject o = new GameObject (name);
			for (int i = 0; i < this._edges.Count; i++) {
				this._edges[i].draw ("rouge", 0.1f, 
					"e : " + i.ToString ()).transform.parent = o.transform;
			}
		}

	}

	/// <summary>
	/// Keys are positions in the input list, and loops of two or fewer edges are skipped, so the
	/// keys can have gaps.
	/// </summary>
	private List<List<Edge>> _input_loops;
	private Dictionary<int, Loop> _loops;

	public List<List<Edge>> _output_loops_edged;
	public List<Loop> _output_loops;

	public LoopAnalyser (List<List<Edge>> loops)
	{
		this._input_loops = loops;

		this._loops = new Dictionary<int, Loop>();

		for (int k = 0; k < loops.Count; k++) {
			if (_input_loops [k].Count > 2) {
				this._loops [k] = new Loop (_input_loops [k], k);
			}
		}
	}

	/// <summary>
	/// Walks the level pairs from the root; every outline gets each contained hole spliced into its
	/// edge list, and outlines without holes pass through unchanged. Holes are only tested against
	/// the level just below them, and the walk stops after 1000 rounds at most.
	/// </summary>
	public void link () {
		List<Loop> out_links_tmp = new List<Loop> ();

		LoopTree tree = this.buildTree ();
		tree.goRoot ();
		List<List<Loop>> pair = tree.getPair ();

		int iter = 1000;
		while (pair.Count > 0 && iter > 0) {
			List<Loop> parents = pair [0];
				
			List<Loop> children = null;

			if (pair.Count == 2) {
				children = pair [1];
			}

			for (int i = 0; i < parents.Count; i++) {
				List<Loop> childrenOfThis = new List<Loop> ();
				if (children != null) {
					for (int j = 0; j < children.Count; j++) {
						if (children [j].isInside (parents [i])) {
							childrenOfThis.Add (children [j]);
						}
					}
				}
				if (childrenOfThis.Count == 0) {
					out_links_tmp.Add (parents [i]);
				}
				else {
					// includeLoop edits the parent's list in place, so each further hole is
					// spliced into the list that already holds the earlier ones.
					Loop includedLoop = parents [i];
					for (int k = 0; k < childrenOfThis.Count; k++) {
						includedLoop = this.includeLoop (includedLoop, childrenOfThis [k]);
					}
					out_links_tmp.Add (includedLoop);
				}
			}

			pair = tree.getPair ();
			iter--;
		}
		for (int i = 0; i < out_links_tmp.Count; i++) {
			Debug.Log ("OUTPUT " + i);
		}

		this._output_loops_edged = new List<List<Edge>> ();
		for (int i = 0; i < out_links_tmp.Count; i++) {
			this._output_loops_edged.Add (out_links_tmp [i]._edges);
		}

		Debug.Log ("sorting done");
	} 

	/// <summary>
	/// Same level-pair walk as link, but each contained child is recorded as a hole of its outline;
	/// these are the Loop objects held in _loops, so addHole changes them in place.
	/// </summary>
	public void findHoles () {
		List<Loop> filledin_holes = new List<Loop> ();

		LoopTree tree = this.buildTree ();
		tree.goRoot ();
		List<List<Loop>> pair = tree.getPair ();

		int iter = 1000;
		while (pair.Count > 0 && iter > 0) {
			List<Loop> parents = pair [0];

			List<Loop> children = null;

			if (pair.Count == 2) {
				children = pair [1];
			}

			for (int i = 0; i < parents.Count; i++) {
				if (children != null) {
					for (int j = 0; j < children.Count; j++) {
						if (children [j].isInside (parents [i])) {
							parents [i].addHole (children [j]);
						}
					}
				}
				filledin_holes.Add (parents [i]);
			}

			pair = tree.getPair ();
			iter--;
		}
		this._output_loops = filledin_holes;
	}

	/// <summary>
	/// Edits the parent's edge list in place (and the child's, unless the child is walked the other
	/// way), and the returned loop shares the parent's list.
	/// </summary>
	private Loop includeLoop (Loop parent, Loop child) {
		List<Edge> parentEdges = parent._edges;
		List<Edge> childEdges = child._edges;

		bool isP1 = false;
		int index = parent.getLink (child, out isP1);

		Edge bridge;

		// The bridge runs from the parent's vertex nearest the child to the end of the child's
		// last edge.
		if (isP1) {
			bridge = new Edge (parentEdges [index].P1, childEdges.Last ().P2, parentEdges [index].Coord1, childEdges.Last ().Coord2);
		} else {
			bridge = new Edge (parentEdges [index].P2, childEdges.Last ().P2, parentEdges [index].Coord2, childEdges.Last ().Coord2);
		}

		Edge reference;
		// Walks back from the child's last edge until more than 0.5 units of length are covered,
		// or the whole child.
		// The reference edge joins that point to the P2 end of the parent's edge.
		int p = childEdges.Count - 2;
		reference = new Edge (childEdges[p].P2, parentEdges [index].P2, childEdges[p].Coord2, parentEdges [index].Coord2);

		// For example, a last edge of 0.2 and an edge Count-2 of 0.4 give 0.6 after one pass, so
		// the reference stays on edge Count-2's P2.
		float mag = childEdges.Last ().magnitude ();
		while (mag <= 0.5 && p >= 0) {
			mag += childEdges [p].magnitude ();
			reference = new Edge (childEdges[p].P2, parentEdges [index].P2, childEdges[p].Coord2, parentEdges [index].Coord2);
			p--;
		}

		bool isCrossing = Utils2D.Intersect (new V2 (bridge.Coord1.x, bridge.Coord1.z), new V2 (bridge.Coord2.x, bridge.Coord2.z),
			new V2 (reference.Coord1.x, reference.Coord1.z), new V2 (reference.Coord2.x, reference.Coord2.z));
		// When the bridge crosses the reference, the child is walked the other way before splicing.
		if (isCrossing) {
			childEdges = childEdges.Select (e => e.inverted ()).Reverse ().ToList ();
		}

		// The bridge comes first and is walked back after the child's edges; they are placed
		// at the parent's vertex the bridge leaves from.
		childEdges.Insert (0, bridge);
		childEdges.Add (bridge.inverted ());
		// With isP1 the edge at index starts at the bridge's vertex, so the child goes before it;
		// otherwise that edge ends there and the child goes after it.
		parentEdges.InsertRange (isP1 ? index : index + 1, childEdges);
		return new Loop (parentEdges, parent._key);
	}

	/// <summary>
	/// Each pass marks the loops not inside any other remaining loop, stores them as one level,
	/// removes them and moves up. etage is keyed by position in remaining_loops, so the removal
	/// compares positions, not loop keys. The cap counts single loop checks, not passes.
	/// </summary>
	private LoopTree buildTree () {
		LoopTree tree = new LoopTree ();
		List<Loop> remaining_loops = this._loops.Values.ToList ();

		Dictionary<int, Loop> etage = new Dictionary<int, Loop> ();
		bool sorting = true;
		int iter = 1000;

		int i = 0;
		while (sorting && iter > 0 ) {
			bool isUnique = true;
			for (int j = 0; j < remaining_loops.Count; j++) {
				if (j == i) continue;
				if (remaining_loops [i].isInside (remaining_loops [j])) {
					isUnique = false;
					break;
				}
			}
			if (isUnique && i <= remaining_loops.Count - 1) {
				etage [i] = remaining_loops [i];
			}

			if (i == remaining_loops.Count - 1) {
				tree.addRange (etage.Values.ToArray ());
				List<Loop> new_remaining_loops = new List<Loop> ();

				HashSet<int> cles = new HashSet<int> (etage.Keys.ToArray ());
				for (int j = 0; j < remaining_loops.Count; j++) {
					if (!cles.Contains (j)) {
						new_remaining_loops.Add (remaining_loops [j]);
					}
				}
				remaining_loops = new_remaining_loops;
				tree.goUp ();
				etage.Clear ();
				i = 0;
				if (remaining_loops.Count == 0) {
					sorting = false;
				}
			}
			else {
				i++;
			}
			iter--;
		}
		return tree;
	}
}
