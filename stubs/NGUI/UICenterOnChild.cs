// Stands in for NGUI's UICenterOnChild: springs the scroll view above it so that a chosen child
// sits at the centre of the view, remembers that child, and calls onFinished when the spring
// stops. When enabled it centres on the child nearest to the view's centre (by the children's
// positions in the panel's space).
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
    public float springStrength = 8f;
    public SpringPanel.OnFinished onFinished;

    private GameObject mCenteredObject;

    public GameObject centeredObject
    {
        get { return mCenteredObject; }
    }

    private void OnEnable()
    {
        UIScrollView scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
        UIPanel panel = scrollView == null ? null : scrollView.panel;
        if (panel == null)
        {
            return;
        }
        Vector3 center = PanelCenter(panel);
        Transform nearest = null;
        float nearestDistance = float.MaxValue;
        foreach (Transform child in transform)
        {
            float distance = Vector3.Distance(panel.transform.InverseTransformPoint(child.position), center);
            if (child.gameObject.activeSelf && distance < nearestDistance)
            {
                nearest = child;
                nearestDistance = distance;
            }
        }
        CenterOn(nearest);
    }

    public void CenterOn(Transform target)
    {
        UIScrollView scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
        UIPanel panel = scrollView == null ? null : scrollView.panel;
        if (panel == null || target == null)
        {
            return;
        }
        Transform panelTransform = panel.transform;
        Vector3 offset = panelTransform.InverseTransformPoint(target.position) - PanelCenter(panel);
        if (!scrollView.MovesHorizontally)
        {
            offset.x = 0f;
        }
        if (!scrollView.MovesVertically)
        {
            offset.y = 0f;
        }
        offset.z = 0f;
        mCenteredObject = target.gameObject;
        SpringPanel.Begin(panel.gameObject, panelTransform.localPosition - offset, springStrength).onFinished = onFinished;
    }

    /// <summary>The centre of the panel's view, in the panel's space.</summary>
    private static Vector3 PanelCenter(UIPanel panel)
    {
        Vector3[] corners = panel.worldCorners;
        return panel.transform.InverseTransformPoint(Vector3.Lerp(corners[0], corners[2], 0.5f));
    }
}
