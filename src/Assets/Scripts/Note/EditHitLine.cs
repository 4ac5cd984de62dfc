/*
 * Removes its own object 4.5 seconds after Start by invoking Delete.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditHitLine : MonoBehaviour
{
    private void Start()
    {
        Invoke("Delete", 4.5f);
    }

    private void Delete()
    {
        Destroy(gameObject);
    }
}
