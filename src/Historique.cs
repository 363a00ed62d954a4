/*
 * Keeps an undo/redo history of HistoriqueState objects and replays them against the shared shapes
 * and file list. The newest state sits at the front of historyStack. Undo moves it onto redoStack,
 * and redo moves it back. Adding a new state clears redoStack and trims the oldest entries beyond
 * the limit. Both stacks are created in Start, so no history call may come before it.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Historique : SingletonUI<Historique>
{
    /// <summary>
    /// Maximum number of undo states kept; addState drops states from the back, where the oldest
    /// ones are.
    /// </summary>
    private float _historiqueLimit = 200;
    public SharedShapes _sharedShapes;
    public FileLister _fileLister;

    private LinkedList<HistoriqueState> historyStack;
    private Stack<HistoriqueState> redoStack;

    // Use this for initialization
    void Start() {
        historyStack        = new LinkedList<HistoriqueState>();
        redoStack           = new Stack<HistoriqueState>();
    }

    public void goPreviousState() {
        if (historyStack.Count > 0) {
            HistoriqueState state = historyStack.First<HistoriqueState>();
            historyStack.RemoveFirst();
            state.undo(this._sharedShapes, this._fileLister);
            redoStack.Push(state);
        }
    }
    public void goNextState() {
        if (redoStack.Count > 0) {
            HistoriqueState state = redoStack.Pop();
            state.redo(this._sharedShapes, this._fileLister);
            historyStack.AddFirst(state);
        }
    }

    public void addState(HistoriqueState state) {
        if (state != null) {
            // A new action makes any undone states unreachable, so they are discarded before the
            // new state goes to the front.
            redoStack.Clear();
            redoStack                           = new Stack<HistoriqueState>();
            historyStack.AddFirst(state);
            while (historyStack.Count > _historiqueLimit)
                historyStack.RemoveLast();

            Debug.Log("HISTORIQUE [" + historyStack.Count + "]");
        }
    }
}
