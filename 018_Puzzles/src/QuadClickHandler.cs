/*
 * On each left click, casts a ray from the main camera; hitting a Quad-tagged collider spawns one
 * info panel beside the hit point, and hitting anything else removes it. currentPanel holds the
 * single live panel. The panel is nudged away from nearby quads, gets its text from the quad's
 * QuadInfo, and may get a line joining it to the quad's center.
 */
using UnityEngine;

public class QuadClickHandler : MonoBehaviour
{
    public GameObject infoPanelPrefab;
    private GameObject currentPanel;

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit) && hit.transform.CompareTag("Quad"))
            {
                ShowInfoPanel(hit.transform, hit.point);
            }
            else
            {
                if (currentPanel != null)
                {
                    Destroy(currentPanel);
                    currentPanel = null;
                }
            }
        }
    }

    void ShowInfoPanel(Transform quadTransform, Vector3 hitPoint)
    {
        // Clicking a second quad replaces the old panel; currentPanel is reassigned just below, so
        // it is not cleared here.
        if (currentPanel != null)
        {
            Destroy(currentPanel);
        }

        currentPanel = Instantiate(infoPanelPrefab);

        // Step 1: Offset slightly from the hit point
        Vector3 offset = quadTransform.right * 0.005f + quadTransform.up * 0.005f;
        Vector3 tentativePosition = hitPoint + offset;

        // Step 2: Avoid overlapping with other quads
        Vector3 finalPosition = ComputeSafePanelPosition(quadTransform, tentativePosition);
        currentPanel.transform.position = finalPosition;

        // Optional: assign text
        TMPro.TextMeshProUGUI panelText = currentPanel.GetComponentInChildren<TMPro.TextMeshProUGUI>();
        if (panelText != null)
        {
            QuadInfo info = quadTransform.GetComponent<QuadInfo>();
            if (info != null)
            {
                panelText.text = info.displayText;
            }
            else
            {
                panelText.text = "No info available.";
            }
        }

        // Optional: line renderer update
        LineRenderer line = currentPanel.GetComponentInChildren<LineRenderer>();
        if (line != null)
        {
            line.positionCount = 2;
            line.SetPosition(0, quadTransform.position);
            line.SetPosition(1, currentPanel.transform.position);
        }
    }

    /// <summary>
    /// Tries up to ten positions, checking a 0.06-radius sphere for other quads and stepping 0.01
    /// outward each time. After ten misses the point is up to 0.1 past the start and is returned
    /// even if it still overlaps.
    /// </summary>
    Vector3 ComputeSafePanelPosition(Transform quadTransform, Vector3 basePosition)
    {
        Vector3 candidate = basePosition;
        float offsetStep = 0.01f;
        int maxTries = 10;

        for (int i = 0; i < maxTries; i++)
        {
            Collider[] colliders = Physics.OverlapSphere(candidate, 0.06f);
            bool overlapping = false;
            foreach (Collider col in colliders)
            {
                // The clicked quad is skipped because the panel starts right on it.
                if (col.CompareTag("Quad") && col.transform != quadTransform)
                {
                    overlapping = true;
                    break;
                }
            }

            if (!overlapping)
                break;

            // Shift slightly along the direction from quad center to panel
            Vector3 shiftDir = (candidate - quadTransform.position).normalized;
            candidate += shiftDir * offsetStep;
        }

        return candidate;
    }
}
