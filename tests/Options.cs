/*
 * Tests a group of three linked checkboxes read through ItemMoreOption.toTuple, covering a click,
 * a repeated click and an uncheck by code.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Options
{
    static Checkbox Box(string name)
    {
        GameObject go = new GameObject(name, typeof(Image), typeof(Button));
        // The object starts inactive so its fields can be set before the checkbox runs.
        go.SetActive(false);
        Checkbox cb = go.AddComponent<Checkbox>();
        cb.go_check = new GameObject("check");
        cb.go_unchecked = new GameObject("unchecked");
        cb.linckedCheckbox = new Checkbox[0];
        return cb;
    }

    [Fact]
    public void CheckboxesToggleAndLinkedOnesKeepOneChecked()
    {
        Engine.Reset();
        Checkbox x = Box("X"), y = Box("Y"), z = Box("Z");
        x.isChecked = true;
        x.linckedCheckbox = new[] { y, z };
        y.linckedCheckbox = new[] { x, z };
        z.linckedCheckbox = new[] { x, y };
        GameObject row = new GameObject("row");
        row.SetActive(false);
        ItemMoreOption item = row.AddComponent<ItemMoreOption>();
        item.cb_X = x; item.cb_Y = y; item.cb_Z = z;
        // All four objects are activated only once every field is set. One Step then runs the
        // first frame.
        foreach (GameObject g in new[] { x.gameObject, y.gameObject, z.gameObject, row }) g.SetActive(true);
        Engine.Step();
        Assert.Equal(System.Tuple.Create(true, false, false), item.toTuple());
        y.GetComponent<Button>().Press();
        Assert.Equal(System.Tuple.Create(false, true, false), item.toTuple());
        Assert.True(y.go_check.activeSelf && !y.go_unchecked.activeSelf);
        y.GetComponent<Button>().Press();
        // clicking the only checked box of a group leaves it checked
        Assert.Equal(System.Tuple.Create(false, true, false), item.toTuple());
        // Y's first linked box is x, so x becomes checked.
        y.uncheck(); // by code: the first linked one is checked instead
        Assert.Equal(System.Tuple.Create(true, false, false), item.toTuple());
    }
}
