using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Leaves Inspector fields at None, as the scene has them: the fields named here hold run-time state
/// (the current chamber, overlay, input field, shape...) that the program sets itself. Kit.Fill links every
/// unset reference, so on Awake (after Fill, before any Start) this clears those fields on the scripts of its
/// object and removes the placeholders Fill made for them.
/// </summary>
public class PanelsInspectorNone : MonoBehaviour
{
    public List<string> Fields = new List<string>();

    void Awake()
    {
        foreach (var script in GetComponents<MonoBehaviour>())
        {
            if (script == this) continue;
            foreach (var field in Fields)
            {
                object value;
                try { value = Kit.Get(script, field); }
                catch (MissingFieldException) { continue; }
                GameObject made = value is GameObject go ? go : value is Component c ? c.gameObject : null;
                // Only what Fill made: a child of this object named after the field.
                if (made != null && made.name == field && made.transform.parent == transform)
                {
                    made.SetActive(false);
                    Object.Destroy(made);
                }
                if (value is Object) Kit.Set(script, field, null);
            }
        }
    }

    public static void On(GameObject go, params string[] fields)
    {
        var none = go.GetComponent<PanelsInspectorNone>() ?? go.AddComponent<PanelsInspectorNone>();
        none.Fields.AddRange(fields);
    }
}
