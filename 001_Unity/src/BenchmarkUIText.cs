/*
 * Measures UI cost. Start clones benchmarkObject 2000 times under this object, stacks the clones
 * vertically and logs how long that took. Update then logs the average frame rate over each span
 * of at least 10 seconds.
 */
using System;
using UnityEngine;

[Serializable]
public class BenchmarkUIText : MonoBehaviour
{
    public virtual void Start()
    {
        // Turns off vsync and uses the platform-default frame rate target, so vsync does not cap
        // the measured FPS.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = -1;
        int objectCount = 2000;
        objectPool = new GameObject[objectCount];
        objectParent = gameObject;
        double realtimeSinceStartup = PreciseTime.realtimeSinceStartup;
        float yOffset = 0;
        // Each clone's top edge sits one spacing lower than the previous one: 1920 / 2000 = 0.96,
        // so clone i is offset by i × 0.96 and the last by about 1919 units.
        float spacing = 1920f/objectCount;

        for (int i = 0; i < objectCount; i++)
        {
            objectPool[i] = Instantiate(benchmarkObject);
            objectPool[i].transform.parent = objectParent.transform;

            Component[] componentsInChildren = objectPool[i].GetComponentsInChildren(typeof (RectTransform));
            for (int j = 0; j < componentsInChildren.Length; j++)
            {
                var rectTransform = componentsInChildren[j] as RectTransform;
                rectTransform.offsetMin = new Vector2(0, 0);
                rectTransform.offsetMax = new Vector2(0, -yOffset);
            }

            yOffset += spacing;
        }

        double realtimeSinceStartup2 = PreciseTime.realtimeSinceStartup;
        Debug.Log(objectCount + " objects instantiated in " + (realtimeSinceStartup2 - realtimeSinceStartup) + " seconds.");
        lastCountTime = PreciseTime.unscaledTime;
    }

    public virtual void Update()
    {
        frames++;
        thisCountTime = PreciseTime.unscaledTime;

        // FPS is frames divided by the real elapsed time, which is 10 seconds or slightly more;
        // for example, 600 frames over 10.02 s logs about 59.9.
        if (!(thisCountTime - lastCountTime < 10f))
        {
            double num = thisCountTime - lastCountTime;
            Debug.Log("FPS at " + lastCountTime.ToString("F0") + ": " + frames/num);
            lastCountTime = thisCountTime;
            frames = 0;
        }
    }

    public virtual void Main()
    {
    }

    public GameObject benchmarkObject;

    private GameObject[] objectPool;

    private GameObject objectParent;

    private int frames;

    private double lastCountTime;

    private double thisCountTime;
}
