/*
 * Builds and shows the song pack list window from the shared product table. A single static
 * instance, set in Awake, backs the static Show, Hide and WindowSet calls. On the first Show, a
 * coroutine waits until products are pulled, then SetSongPackDisplays creates one display per
 * SONG_PACK product, stacks them and grows the scroll content. Displays that already exist are
 * repopulated in place, and windowSet stops the build from running again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISongPackWindow : MonoBehaviour
{
    /// <summary>
    /// The last instance to run Awake wins. The static calls do nothing while it is null.
    /// </summary>
    static private UISongPackWindow instance;

    [SerializeField] private GameObject window;
    [SerializeField] private GameObject[] songPackDisplayPrefabs;
    [SerializeField] private Scrollbar scrollbar;
    [SerializeField] private List<UISongPackDisplay> songPackDisplays = new List<UISongPackDisplay>();
    [SerializeField] private Vector2 contentSpacing = Vector2.zero;
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private RectTransform songPackParent;
    [SerializeField] private RectTransform contentRect;

    /// <summary>
    /// Set only once SetSongPackDisplays completes, so an interrupted load is retried on the next
    /// Show.
    /// </summary>
    private bool windowSet = false;

    public static bool WindowSet()
    {
        return (instance != null && instance.windowSet);
    }

    void Awake()
    {
        instance = this;
    }

    public static void HideWindow()
    {
        if (instance != null)
        {
            instance.Hide();
        }
    }

    public static void ShowWindow()
    {
        if (instance != null)
        {
            instance.Show();
        }
    }

    // Use this for initialization
    void Start()
    {
    }

    public void Show()
    {
        if (!window.activeSelf)
        {
            // Any open buy confirmation is closed when the window opens or closes, so a popup
            // cannot outlive the list.
            UIConfirmPopupController.Hide(UIConfirmPopup.ConfirmType.BuyProductForCost, true);
            window.SetActive(true);
            scrollbar.value = 1f;
            if (!windowSet)
            {
                // The coroutine runs on the window's own MonoBehaviour, so Hide's
                // StopAllCoroutines cancels a pending wait.
                instance.StartCoroutine(PullSongPacks());
            }
        }
    }

    public void Hide()
    {
        if (window.activeSelf)
        {
            UIConfirmPopupController.Hide(UIConfirmPopup.ConfirmType.BuyProductForCost, true);
            window.SetActive(false);
            StopAllCoroutines();
        }
    }

    public IEnumerator PullSongPacks()
    {
        if (IAPController.instance.productsPulled)
        {
            SetSongPackDisplays();
        }
        else
        {
            // Polls once per frame until the product pull finishes.
            while (!IAPController.instance.productsPulled)
            {
                yield return null;
            }

            SetSongPackDisplays();
        }
    }

    public void SetSongPackDisplays()
    {
        List<int> keys = new List<int>(IAPController.instance.products.Keys);

        int songsInPack = 0;
        int songPackIndex = 0;

        for (int i = 0; i < keys.Count; ++i)
        {
            if (IAPController.instance.products[keys[i]].type == "SONG_PACK")
            {
                if (i >= songPackDisplays.Count)
                {
                    // The prefab is chosen by the size of ids, which includes the pack's own
                    // entry. For example, 8 ids select prefab index 2.
                    if (IAPController.instance.products[keys[i]].ids.Length <= 5)
                    {
                        songsInPack = 0;
                    }
                    else if (IAPController.instance.products[keys[i]].ids.Length <= 7)
                    {
                        songsInPack = 1;
                    }
                    else if (IAPController.instance.products[keys[i]].ids.Length <= 10)
                    {
                        songsInPack = 2;
                    }
                    else if (IAPController.instance.products[keys[i]].ids.Length <= 13)
                    {
                        songsInPack = 3;
                    }
                    else if (IAPController.instance.products[keys[i]].ids.Length <= 17)
                    {
                        songsInPack = 4;
                    }

                    songPackDisplays.Add(Instantiate(songPackDisplayPrefabs[songsInPack]).GetComponent<UISongPackDisplay>());
                    songPackDisplays[songPackDisplays.Count - 1].GetComponent<TransferScrollFocus>().SetScrollRect(scrollRect);
                    songPackDisplays[songPackDisplays.Count - 1].PopulateInfo(keys[i]);
                    RectTransform packRect = songPackDisplays[songPackDisplays.Count - 1].GetComponent<RectTransform>();
                    Transform packTransform = songPackDisplays[songPackDisplays.Count - 1].transform;
                    // Passing false keeps the prefab's local layout values instead of preserving
                    // its world position.
                    packRect.SetParent(songPackParent, false);
                    packTransform.localScale = Vector3.one; // seems to scale up to like 1.119 unless this is here
                    Vector3 localPos = packTransform.localPosition;
                    // Each new display is offset by one more spacing step. For example, with
                    // spacing.y -300, the third display moves -600 from its prefab position.
                    localPos.y += contentSpacing.y * (songPackDisplays.Count - 1);
                    packTransform.localPosition = localPos;

                    // The content rect's bottom offset grows by 0.9 of the spacing for later packs
                    // and is reset to zero for the early ones, which sets the scrollable height.
                    Vector2 contentOffset = contentRect.offsetMin;
                    // the first pack will always fully fill the rect on first display. fix by second element
                    if (i > 1)
                    {
                        contentOffset.y += contentSpacing.y * 0.9f;
                    }
                    else
                    {
                        contentOffset.y = 0;
                    }
                    contentRect.offsetMin = contentOffset;

                }
                else
                {
                    // able to set already made song pack display
                    songPackDisplays[songPackIndex].PopulateInfo(keys[i]);
                }

                ++songPackIndex;
            } // end if package is song
        } // end for each key

        windowSet = true;
    }
}
