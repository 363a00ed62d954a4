/*
 * Keeps at most one WorldTextField instance alive. drawTextField destroys the previous one,
 * instantiates the prefab mirrored on x and sets its unit label. It then shows the first non-zero
 * component of initialValues under an x, y or z title and hands over the change callback.
 * UpdateValue rewrites the shown value the same way, and UpdateWorldPosition moves the field.
 */
using UnityEngine;

public class WorldTextFieldManager : SingletonUI<WorldTextFieldManager>
{
    public GameObject _prefabWorldTextField;


    bool TextFieldDisplayed;
    GameObject TextField;
    WorldTextField wtf;
    public WorldTextFieldManager()
    {
        TextFieldDisplayed = false;
        TextField = null;
    }

    public void drawTextField(Vector3 position, Vector3 initialValues, string unit, System.Action<float> valuesChanged)
    {

        hideTextField();
        TextField = GameObject.Instantiate(_prefabWorldTextField, new Vector3(0, 0, 0), Quaternion.identity);
        // An x scale of -1 mirrors the field horizontally; UpdateScalePosition reapplies this same
        // value.
        TextField.transform.localScale = new Vector3(-1, 1, 1);
        wtf = TextField.GetComponent<WorldTextField>();

        
        // unit of translation (mm, °)
        if (unit.ToLower().Contains("mm"))
        {
            wtf.setUnitMM();
        }
        else if (unit.ToLower().Contains("°"))
        {
            wtf.setUnitDEG();
        }

        // Only the first non-zero component is shown, so (0, 5, 0) shows 5 under "y :". If all
        // three are zero, neither value nor title is set and the prefab's text remains.
        if (initialValues.x != 0)
        {
            wtf.setTextValue(initialValues.x);
            wtf.setTitle("x :");
        }
        else if (initialValues.y != 0)
        {
            wtf.setTextValue(initialValues.y);
            wtf.setTitle("y :");
        }
        else if (initialValues.z != 0)
        {
            wtf.setTextValue(initialValues.z);
            wtf.setTitle("z :");
        }



        wtf.OnValueChange(valuesChanged);

        // This sets the position of the manager's own GameObject; the instantiated field is placed
        // separately through UpdateWorldPosition.
        gameObject.transform.position = position;

    }

    public void UpdateValue(Vector3 value)
    {

        if(wtf != null){
            if (value.x != 0)
            {
                wtf.setTextValue(value.x);
                wtf.setTitle("x :");
            }
            else if (value.y != 0)
            {
                wtf.setTextValue(value.y);
                wtf.setTitle("y :");
            }
            else if (value.z != 0)
            {
                wtf.setTextValue(value.z);
                wtf.setTitle("z :");
            }
        }

    }

    public void UpdateWorldPosition(Vector3 position)
    {

        if (TextField != null)
        {
            TextField.transform.position = position;
        }
    }

    public void UpdateScalePosition(Vector3 scale)
    {

        if (TextField != null)
        {
            TextField.transform.localScale = new Vector3(-1, 1, 1);
        }
    }

    public void hideTextField()
    {
        Destroy(TextField);
    }

}
