/*
 * Shows stacked alerts on a canvas. Generate instantiates the prefab for a type and fills in its
 * title and wrapped content. It then pushes each shown alert down by the new alert's height plus
 * the gap, and slides the new alert left by its own width. An alert's close button slides it back
 * out and destroys it when that slide ends, while rearrangeAlerts closes the gap it leaves. Alerts
 * are kept in _displayedAlerts by Guid, and Start must run before Generate because Start creates
 * that dictionary.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class AlertGenerator : SingletonUI<AlertGenerator>
{
    public Canvas Canvas;
    /// <summary>
    /// Vertical gap kept between stacked alerts, and between the top alert and its start position.
    /// </summary>
    public float _seperationHeight = 10;
    /// <summary>
    /// Used as both anchorMin and anchorMax, so every alert hangs from this one point of the
    /// canvas.
    /// </summary>
    public Vector2 _beginAnchor;
    /// <summary>
    /// Only the y part is read: it offsets the first alert downward from the anchor.
    /// </summary>
    public Vector2 _beginPosition;
    private Dictionary<Guid, GameObject> _displayedAlerts;
    public enum AlertType{
        INFO,
        WANRING,
        ALERT,
        CHECK
    }
    public GameObject prefab_info;
    public GameObject prefab_warning;
    public GameObject prefab_alert;
    public GameObject prefab_check;

	void Start(){
        _displayedAlerts = new Dictionary<Guid,GameObject>();
    }

    bool initialized = false;
    private void initialize(){
        _screenWidth = Screen.width;
        _screenHeight = Screen.height;
    }

    private int titleFontSize = 21;
    private int contentFontSize = 20;
    private float _screenWidth;
    private float _screenHeight;
    public GameObject Generate(string title, string content, AlertType type = AlertType.INFO){

        if(!initialized){
            initialize();
        }

        Guid id = Guid.NewGuid();
        GameObject alertContainer = getPrefab(type);
        
        alertContainer.name = "Alert : " + id; 
        alertContainer.transform.parent = Canvas.transform;

        var components = alertContainer.GetComponentsInChildren<Text>();

        // Relies on the prefab's child order: the first Text found is the title and the second is
        // the content.
        Text titleField = components[0];
        titleField.text = title;

        Text contentField = components[1];
        // Content is wrapped to lines of at most 30 characters before layout, so the measured
        // height fits the wrapped text.
        contentField.text = splitLongString(content, 30);

        var buttons = alertContainer.GetComponentsInChildren<Button>();
        var deleteButton = buttons[0];
        // Disabling the button first means a second click cannot start another removal of the same
        // alert.
        deleteButton.onClick.AddListener(()=>{ deleteButton.interactable = false; destroyAlert(alertContainer,id); });

        RefreshLayout(alertContainer);

        RectTransform rec = alertContainer.GetComponent<RectTransform>();

        rec.anchorMin = new Vector2(_beginAnchor.x, _beginAnchor.y);
        rec.anchorMax = new Vector2(_beginAnchor.x, _beginAnchor.y);
        // With a gap of 10 and a _beginPosition.y of 20, the alert sits 30 below the anchor.
        rec.anchoredPosition = new Vector3(0, -_seperationHeight - _beginPosition.y);
        rec.localScale = new Vector3(1,1,1);

        AppendAlert(alertContainer, id);

        return alertContainer;
    }

    private void AppendAlert(GameObject go, Guid id, Action callback = null){

        RefreshLayout(go);

        float x = go.GetComponent<RectTransform>().rect.width;
        float y = go.GetComponent<RectTransform>().rect.height;

        // Each existing alert moves down by the new alert's height plus the gap, which makes room
        // at the top.
        foreach(var kvp in _displayedAlerts){
            Vector2 shift = new Vector2(0, - y - _seperationHeight);
            StartCoroutine(animate(0.3f, kvp.Value, shift, callback));
        }

        // The new alert is added after the loop, so it isn't pushed down along with the others.
        _displayedAlerts.Add(id, go);

        var move = new Vector2(- x, 0);
        StartCoroutine(animate(0.3f, go, move, callback));

    }

    private void destroyAlert(GameObject alert, Guid id){

        RefreshLayout(alert);
        
        float x = alert.GetComponent<RectTransform>().rect.width;

        var move = new Vector2(x, 0);
        // The entry stays in the dictionary until the slide ends, so the alert can still be found
        // by id and destroyed there.
        StartCoroutine(animate(0.3f, alert, move, ()=>
        {
            GameObject.Destroy(_displayedAlerts[id]);
            _displayedAlerts.Remove(id);
        }));

        // The closing alert is ignored when re-stacking, so the others move over its space while
        // it slides out.
        HashSet<Guid> ignored = new HashSet<Guid>();
        ignored.Add(id);
        rearrangeAlerts(ignored);
    }

    private void rearrangeAlerts(HashSet<Guid> AlertAignorer){

        SortedDictionary<float, Guid> Sorted = new SortedDictionary<float, Guid>();
        Dictionary<Guid, Vector2> MoveAlert = new Dictionary<Guid, Vector2>();
        Dictionary<Guid, float> yPositions = new Dictionary<Guid, float>();

        foreach(var kvp in _displayedAlerts){
            
            if(!AlertAignorer.Contains(kvp.Key)){
                float yPosition = kvp.Value.GetComponent<RectTransform>().anchoredPosition.y;
                Sorted[yPosition] = kvp.Key;
                yPositions[kvp.Key] = yPosition;
                MoveAlert[kvp.Key] = Vector2.zero;
            }
        }

        // Sorted orders alerts by ascending anchored y, and reversing that list gives them from
        // top to bottom.
        List<Guid> orderList = Sorted.Values.ToList();

        orderList.Reverse();

        // When i is -1, the top alert is compared with the start position; each later step
        // compares alert i with the one below it. Moves are summed, so closing a gap lifts that
        // alert and every alert below it by the excess.
        for(int i = -1; i < orderList.Count - 1; i++){
            Guid id1 = Guid.Empty;
            Guid id2 = orderList[i+1];
            float HeightId1 = 0;
            float separation = 0;

            if(i != -1){
                id1 = orderList[i];
                HeightId1 = _displayedAlerts[id1].GetComponent<RectTransform>().rect.height;
                // Gap between the bottom edge of the alert above and the top of this one. For
                // example, y -10 with height 50 over y -80 gives -60 - -80 = 20, and with a
                // separation of 10 the rest move up by 10. An overlap is a negative gap.
                separation = (yPositions[id1] - HeightId1) - yPositions[id2];
            }else{
                // With a _beginPosition.y of 0, a gap of 10 and the top alert at y -70, this gives
                // 70, so that alert and each one below it rise by 60.
                separation = -(yPositions[id2] + _beginPosition.y);
            }

            if(separation > _seperationHeight){
                for(int j = i + 1; j < orderList.Count; j++){
                    Vector2 move = MoveAlert[orderList[j]];
                    move.y += separation - _seperationHeight;
                    MoveAlert[orderList[j]] = move;
                }
            }
        }

        foreach(var kvp in MoveAlert){
            // Moves are computed from the starting positions and then run together; a zero move
            // still runs a coroutine.
            StartCoroutine(animate(0.2f, _displayedAlerts[kvp.Key], kvp.Value));
        }
    }

    /// <summary>
    /// Adds the per-frame difference to the current position instead of setting it, so several
    /// animate calls on one object combine, as when an alert is pushed down while it slides in. The
    /// final step lands exactly on start plus move and then runs the callback.
    /// </summary>
    IEnumerator animate(float time, GameObject go, Vector2 move, Action callback = null){
        float timeLeft = 0f;
        var mvt = Vector2.zero;
        Vector2 startPosition = go.GetComponent<RectTransform>().anchoredPosition;
        Vector2 endPosition = startPosition + move;

        Vector2 currentPosition = startPosition;

        go.SetActive(true);
        while(timeLeft < time){

            mvt.x = Mathf.Lerp(startPosition.x, endPosition.x, timeLeft / time) - currentPosition.x;
            mvt.y = Mathf.Lerp(startPosition.y, endPosition.y, timeLeft / time) - currentPosition.y;

            go.GetComponent<RectTransform>().anchoredPosition += mvt;
            currentPosition += mvt;

            timeLeft += Time.deltaTime;

            yield return null;
        }

        mvt = endPosition - currentPosition;
        go.GetComponent<RectTransform>().anchoredPosition += mvt; 

        if(callback != null){
            callback();
        }

        yield return null;
    }
    
    /// <summary>
    /// Toggling each group and forcing a rebuild updates rect sizes in the same frame, so width and
    /// height read right afterwards are current.
    /// </summary>
    public void RefreshLayout(GameObject alert){

        var lg = alert.GetComponentsInChildren<VerticalLayoutGroup>();
        var hlg = alert.GetComponentsInChildren<HorizontalLayoutGroup>();

        foreach(var g in lg){
            g.enabled = false;
            g.enabled = true;
            LayoutRebuilder.ForceRebuildLayoutImmediate(g.transform as RectTransform);
        }

        foreach(var g in hlg){
            g.enabled = false;
            g.enabled = true;
            LayoutRebuilder.ForceRebuildLayoutImmediate(g.transform as RectTransform);
        }
    }

    /// <summary>
    /// Each call creates a new instance at the origin, and any value outside the four cases falls
    /// back to the info prefab.
    /// </summary>
    public GameObject getPrefab(AlertType t){
        switch(t){
            case AlertType.INFO:
                return Instantiate(prefab_info, new Vector3(0, 0, 0), Quaternion.identity);
            case AlertType.WANRING:
                return Instantiate(prefab_warning, new Vector3(0, 0, 0), Quaternion.identity);
            case AlertType.ALERT:
                return Instantiate(prefab_alert, new Vector3(0, 0, 0), Quaternion.identity);
            case AlertType.CHECK:
                return Instantiate(prefab_check, new Vector3(0, 0, 0), Quaternion.identity);
            default:
                return Instantiate(prefab_info, new Vector3(0, 0, 0), Quaternion.identity);
        }
    }
    /// <summary>
    /// Breaks lines after whitespace where it can, and cuts a word longer than length every length
    /// characters. Regex.Split returns the captured text with empty strings between matches, and
    /// the empty ones are dropped. For example, "hello world" with length 5 becomes "hello\nworld".
    /// </summary>
    private string splitLongString(string inputString, int length)
    {
        string pattern = @"(.{1," + length + @"})(?:\s|$)|(.{" + length + "})";
        var result = Regex.Split(inputString, pattern);


        List<string> pieces = result.Where(x=> x.Length > 0).ToList();

        return string.Join("\n", pieces);
    }
}
