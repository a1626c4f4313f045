using UnityEngine;

// marks a field shown greyed out in the inspector
public class ReadOnlyAttribute : PropertyAttribute
{
}
