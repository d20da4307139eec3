using System;
using UnityEngine;

/// <summary>
/// Places environment assets (bushes, trees). Each placed asset is a child of foliageParent with an
/// Image whose sprite names the asset type.
/// </summary>
public class AssetTool : MonoBehaviour
{
    /// <summary>Parent of the placed assets.</summary>
    public Transform foliageParent;
    /// <summary>True while an asset follows the cursor waiting to be placed.</summary>
    public bool isInCreateMode;

    /// <summary>Starts placing a bush at the cursor.</summary>
    public void AddBush()
    {
        throw new NotImplementedException("AssetTool.AddBush is issue 11.");
    }

    /// <summary>Starts placing a tree at the cursor.</summary>
    public void AddTree()
    {
        throw new NotImplementedException("AssetTool.AddTree is issue 11.");
    }
}
