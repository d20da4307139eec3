/*
 * Hands out rising sorting-order values and reorders the scene's drawable objects (ShapeScript,
 * LineGenerator and LineDrawController components) by their sortingOrder. Each reorder call first
 * gathers every such object into one ascending list, then changes orders through ApplyOrder, which
 * acts on whichever of the three components the object carries. The currentSortingOrder counter is
 * the shared source of new top values, and NormalizeOrders resets it. Instance is assigned in
 * Awake, so access through it depends on Awake having run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SortingManager : MonoBehaviour
{
    /// <summary>
    /// Each Awake overwrites this, so with several instances the last one to wake is the one used.
    /// </summary>
    public static SortingManager Instance { get; private set; }

    [Header("Current Sorting Layer Index")]
    public int currentSortingOrder = 0;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Post-increment: with the counter at 5 this returns 5 and leaves 6.
    /// </summary>
    public int GetNextSortingOrder()
    {
        int result = currentSortingOrder;
        currentSortingOrder++;
        return result;
    }

    public void SetSortingOrder(int value, string caller = null)
    {
        currentSortingOrder = value;
        if (!string.IsNullOrEmpty(caller))
            Debug.Log($"[SortingManager] Sorting order manually set to {value} by {caller}");
    }

    public int PeekSortingOrder()
    {
        return currentSortingOrder;
    }

    // ================================================
    // Reorder System
    // ================================================

    public void MoveToFront(GameObject go)
    {
        var all = GetAllSortedObjects();
        if (all.Count == 0)
            return;

        // An object with none of the three components reads as 0 here.
        int current = GetOrderOf(go);
        int topOrder = all.Max(x => x.order);

        if (current >= topOrder)
            return; // ✅ Already at top

        // The new value is taken from the counter, not from topOrder.
        ApplyOrder(go, GetNextSortingOrder());
    }

    public void MoveToBack(GameObject go)
    {
        var all = GetAllSortedObjects();
        if (all.Count == 0)
            return;

        int current = GetOrderOf(go);
        int bottomOrder = all.Min(x => x.order);

        // ✅ Already at the bottom → do nothing
        if (current <= bottomOrder)
            return;

        // ✅ Move it to a NEW bottom slot
        int newBottom = bottomOrder - 1;
        // Example: a lowest order of 2 gives this object 1, below everything else.
        ApplyOrder(go, newBottom);
    }

    public void MoveUp(GameObject go)
    {
        var all = GetAllSortedObjects();
        if (all.Count == 0)
            return;

        int current = GetOrderOf(go);

        int topOrder = all.Max(x => x.order);
        if (current >= topOrder)
            return; // Already at top

        // The list is ascending, so this is the nearest higher neighbour, and objects tied at
        // current are skipped; with orders 1, 3, 7 and current 3, the object at 7 takes 3 and this
        // one takes 7.
        var above = all.First(x => x.order > current);

        ApplyOrder(above.go, current);
        ApplyOrder(go, above.order);
    }

    public void MoveDown(GameObject go)
    {
        var all = GetAllSortedObjects();

        int current = GetOrderOf(go);

        // On the ascending list this picks the nearest lower order; with no match the default
        // tuple has a null go, which the next check catches, and that also covers an empty list.
        var below = all.LastOrDefault(x => x.order < current && x.go != go);

        if (below.go == null)
            return;

        ApplyOrder(below.go, current);
        ApplyOrder(go, below.order);
    }

    // ================================================
    // HELPER — Normalize all orders
    // ================================================

    public void NormalizeOrders()
    {
        var all = GetAllSortedObjects();
        // Renumbers 0 to Count-1 in ascending order, and setting the counter to Count afterwards
        // means the next handed-out value lands above them all.
        for (int i = 0; i < all.Count; i++)
            ApplyOrder(all[i].go, i);

        currentSortingOrder = all.Count;
    }

    // ================================================
    // CORE HELPERS — Detect All Drawable Objects
    // ================================================

    private List<(GameObject go, int order)> GetAllSortedObjects()
    {
        // Objects from all three component types go into one list, and each FindObjectsByType call
        // is made unsorted.
        List<(GameObject go, int order)> list = new();

        // Shapes
        var shapes = FindObjectsByType<ShapeScript>(FindObjectsSortMode.None);
        foreach (var s in shapes)
            list.Add((s.gameObject, s.sortingOrder));

        // Strings
        var strings = FindObjectsByType<LineGenerator>(FindObjectsSortMode.None);
        foreach (var l in strings)
            list.Add((l.gameObject, l.sortingOrder));

        // Pencil lines
        var lines = FindObjectsByType<LineDrawController>(FindObjectsSortMode.None);
        foreach (var l in lines)
            list.Add((l.gameObject, l.sortingOrder));
            
        // sorting operation
        list.Sort((a, b) => a.order.CompareTo(b.order));


        return list;
    }

    private int GetOrderOf(GameObject go)
    {
        // A ShapeScript is checked first, then a LineGenerator, then a LineDrawController, and the
        // first one found decides the order.
        var s = go.GetComponent<ShapeScript>();
        if (s != null) return s.sortingOrder;
        var lg = go.GetComponent<LineGenerator>();
        if (lg != null) return lg.sortingOrder;
        var ldc = go.GetComponent<LineDrawController>();
        if (ldc != null) return ldc.sortingOrder;
        return 0;
    }

    private void ApplyOrder(GameObject go, int newOrder)
    {
        var s = go.GetComponent<ShapeScript>();
        if (s != null)
        {
            // Each type is written differently here: ShapeScript calls ApplySorting and sets the
            // field, LineGenerator only sets the field, and LineDrawController only calls
            // ApplySorting.
            s.ApplySorting(newOrder);
            s.sortingOrder = newOrder;
            return;
        }

        var lg = go.GetComponent<LineGenerator>();
        if (lg != null)
        {
            lg.sortingOrder = newOrder;
            return;
        }

        var ldc = go.GetComponent<LineDrawController>();
        if (ldc != null)
        {
            ldc.ApplySorting(newOrder);
            return;
        }
    }
}
