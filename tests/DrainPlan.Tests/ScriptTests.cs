using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityStandIn;
using Xunit;

// Scripts that run without the scene: the curve geometry of line shapes and the toast queue.
public class ScriptTests
{
    private static List<GameObject> Points(params Vector3[] positions)
    {
        var points = new List<GameObject>();
        foreach (Vector3 p in positions)
        {
            var go = new GameObject("p");
            go.transform.position = p;
            points.Add(go);
        }
        return points;
    }

    [Fact]
    public void StraightLineGetsTwoInterpolatedPositionsPerSegment()
    {
        Engine.Reset();
        var points = Points(new Vector3(0, 0, 5), new Vector3(30, 0, 5), new Vector3(30, 30, 5));
        List<Vector3> line = LineCurveManager.ProcessCurveLogic(points, false, false, 10, p => false);
        // Two 30-unit segments give the first point, then two in-between positions and an end for
        // each segment: 1 + 2 * 3 = 7.
        Assert.Equal(7, line.Count);
        // line[1] at x = 10 shows each segment split in thirds. The input z of 5 comes back as 0.
        Assert.Equal(new Vector3(10, 0, 0), line[1]);
        Assert.Equal(new Vector3(30, 0, 0), line[3]);
        Assert.Equal(new Vector3(30, 30, 0), line[6]);
    }

    [Fact]
    public void CurvePointBendsTheLineAsABezierThroughItsNeighbours()
    {
        Engine.Reset();
        var points = Points(new Vector3(0, 0, 0), new Vector3(50, 100, 0), new Vector3(100, 0, 0));
        List<Vector3> line = LineCurveManager.ProcessCurveLogic(points, false, false, 10, p => p == points[1]);
        // The first point, twenty Bezier samples from it to the last point, then the last point.
        Assert.Equal(22, line.Count);
        Assert.Equal(new Vector3(0, 0, 0), line[1]);
        Assert.Equal(new Vector3(100, 0, 0), line[20]);
        // A quadratic Bezier peaks at half the control point's height.
        float peak = 0;
        foreach (Vector3 p in line) peak = Mathf.Max(peak, p.y);
        // If the twenty samples step t by 1/19, none lands on 0.5. The nearest gives 200 * (9/19)
        // * (10/19) ≈ 49.86, which is why the lower bound is 49.
        Assert.InRange(peak, 49f, 50.01f);
    }

    [Fact]
    public void LoopedSplineClosesThroughTheFirstPoint()
    {
        Engine.Reset();
        var points = Points(new Vector3(0, 0, 0), new Vector3(100, 0, 0), new Vector3(100, 100, 0), new Vector3(0, 100, 0));
        List<Vector3> line = LineCurveManager.ProcessCurveLogic(points, true, true, 10, p => false);
        Assert.True(line.Count > 8);
        // With the loop closed, the last position comes back to within a unit of the first.
        Assert.True(Vector3.Distance(line[0], line[line.Count - 1]) < 1f);
    }

    private static MessagePromptScript Toasts()
    {
        MessagePromptScript script = null;
        Engine.LoadScene(() =>
        {
            GameObject panel = Engine.NewUIObject("MessagePrompt");
            GameObject text = Engine.NewUIObject("Text", panel.transform);
            script = new GameObject("Prompts").AddComponent<MessagePromptScript>();
            script.MessagePrompt = panel;
            script.prompt = text.AddComponent<TextMeshProUGUI>();
        });
        // One step lets the script's start-up run on the scene just loaded, before any prompt is
        // sent.
        Engine.Step();
        return script;
    }

    [Fact]
    public void ToastsShowOneAfterAnotherInOrder()
    {
        Engine.Reset();
        MessagePromptScript toasts = Toasts();
        toasts.SendPrompt("First");
        // Sent with false, false, the text shows plainly, without the bold tags the first toast
        // gets.
        toasts.SendPrompt("Second", false, false);
        Engine.Step();
        Assert.True(toasts.MessagePrompt.activeSelf);
        Assert.Equal("<b>First</b>", toasts.prompt.text);
        // By 2.5 seconds the first toast has ended and the second is up; after another 2.5 both
        // are done and the panel is hidden.
        Engine.RunSeconds(2.5f);
        Assert.Equal("Second", toasts.prompt.text);
        Engine.RunSeconds(2.5f);
        Assert.False(toasts.MessagePrompt.activeSelf);
    }

    [Fact]
    public void AnOverridingToastReplacesTheQueue()
    {
        Engine.Reset();
        MessagePromptScript toasts = Toasts();
        toasts.SendPrompt("First");
        toasts.SendPrompt("Second");
        // true makes Now replace First and Second. Had they stayed queued, a toast would still be
        // showing after five seconds.
        toasts.SendPrompt("Now", true);
        Engine.Step();
        Assert.Equal("<b>Now</b>", toasts.prompt.text);
        Engine.RunSeconds(5f);
        Assert.False(toasts.MessagePrompt.activeSelf);
        // The text is cleared when the last toast ends.
        Assert.Equal("", toasts.prompt.text);
    }
}
