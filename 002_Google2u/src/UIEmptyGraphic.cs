/*
 * Emits an empty mesh unless the static show or overrideShow flag is set, and then renders at 0.4
 * alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIEmptyGraphic : Graphic
{
  public static bool overrideShow;
  public static bool show = false;
  private void Start() 
  {
    var color = base.color;
    color.a = (overrideShow || show) ? 0.4f : 0.0f;
    base.color = color;
  }
  private void OnLevelWasLoaded(int level)
  {
    var color = base.color;
    // Only show is read after a level load, not overrideShow.
    color.a = (show) ? 0.4f : 0.0f;
    base.color = color;
  }

  protected override void OnPopulateMesh(VertexHelper vh)
  {
    if(overrideShow || show)
    {
      base.OnPopulateMesh(vh);
    }
    else
    {
      vh.Clear();
    }
  }
}
