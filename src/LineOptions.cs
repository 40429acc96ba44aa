using UnityEngine;

// The line options panel; the legend lists the drawing's pipe lines only when it is present.
public class LineOptions : MonoBehaviour
{
}
