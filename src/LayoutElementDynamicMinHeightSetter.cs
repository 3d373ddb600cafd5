/*
 * On its second Update, copies the layout's preferred height into the LayoutElement's min height
 * once, then removes itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class LayoutElementDynamicMinHeightSetter : MonoBehaviour
{
    private bool _hasUpdated;

    void Update()
    {
        // Skipping the first frame gives the layout system a pass to compute sizes first.
        if (_hasUpdated)
        {
            setLayoutElementMinHeightToPreferredHeight();
            Destroy(GetComponent<LayoutElementDynamicMinHeightSetter>());
        }
        _hasUpdated = true;
    }

    private void setLayoutElementMinHeightToPreferredHeight()
    {
        float prefferedHeight = LayoutUtility.GetPreferredHeight(GetComponent<RectTransform>());
        
        GetComponent<LayoutElement>().minHeight = prefferedHeight;
    }
}
