using UnityEngine;

/// <summary>
/// Marks a serialized field that the script fills in itself, so the inspector shows it for
/// reading only.
/// </summary>
public class ReadOnlyAttribute : PropertyAttribute {
}
