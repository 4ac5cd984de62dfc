/*
 * Scrolls a recycled set of BeatBar cells over a moving RectTransform so that cells exist only
 * where they overlap a 1080-unit view window. Setup must run first: it returns every shown cell to
 * storage and lays out enough consecutive cells from the current scroll offset. After each move,
 * OnMove carries the cells that left the view from one end of the showing deque to the other. A
 * carried cell goes next to the far end, or is reseeded at the view edge when the whole set has
 * been skipped. Cells are created only when storage is empty.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BeatBarManager : MonoBehaviour
{
    [SerializeField] private RectTransform viewRect;
    [SerializeField] private RectTransform beatParent;
    [SerializeField] private BeatBar beatPrefab;
    [SerializeField] protected float heightOffset;

    /// <summary>
    /// Storage holds inactive cells; showing keeps visible cells in ascending index order from
    /// front to back.
    /// </summary>
    private Queue<BeatBar> storage;
    private Deque<BeatBar> showing;

    /// <summary>
    /// Content y at the previous OnMove, used to tell the scroll direction.
    /// </summary>
    private float beforePosition;

    private float cellSize;
    private float viewSize;
    private RectTransform moveRect;

    private void Awake()
    {
        this.storage = new Queue<BeatBar>();
        this.showing = new Deque<BeatBar>();

        this.moveRect = GetComponent<RectTransform>();
    }

    private void CreateBeat()
    {
        var beat = Instantiate(beatPrefab, beatParent);
        beat.Init();

        storage.Enqueue(beat);
    }

    private BeatBar GetBeat()
    {
        if (storage.Count <= 0)
            CreateBeat();

        storage.Peek().gameObject.SetActive(true);
        return storage.Dequeue();
    }

    public void Setup()
    {
        this.cellSize = Music.BEAT_HEIGHT;
        this.viewSize = 1080f;

        // 초기화
        foreach (var beat in showing)
        {
            beat.gameObject.SetActive(false);
            storage.Enqueue(beat);
        }
        showing.Clear();

        // One cell beyond the view height, so a partly scrolled window stays covered; with a cell
        // size of 100, ceil(10.8) + 1 gives 12 cells.
        int max = Mathf.CeilToInt(viewSize / Music.BEAT_HEIGHT) + 1;
        // Index of the cell containing the view's bottom edge, which is -y + heightOffset in
        // content coordinates.
        int min = Mathf.FloorToInt((-moveRect.localPosition.y + heightOffset) / cellSize);

        for (int i = 0; i < max; i++)
        {
            var beat = GetBeat();
            int index = min + i;

            beat.index = index;

            beat.rect.localPosition = new Vector3(0f, index * cellSize, 0f);
            beat.rect.sizeDelta = new Vector2(beat.rect.sizeDelta.x, cellSize);

            beat.UpdateBeat();

            showing.AddBack(beat);
        }
    }

    public void OnMove()
    {
        // Content moving down or standing still means the view climbs, so the lowest cells are
        // recycled to the top.
        bool plus = beforePosition >= moveRect.localPosition.y;
        int end = showing.Count;

        // Bounded by the count, so each cell is recycled at most once per call.
        for (int i = 0; i < end; i++)
        {
            var head = plus ? showing.PeekFront() : showing.PeekBack();
            var tail = plus ? showing.PeekBack() : showing.PeekFront();

            // Stops as soon as the leading cell is still visible.
            if (IsInside(head.rect)) break;

            var nextVector = plus ? Vector3.up : Vector3.down;

            if (IsInside(tail.rect))
            {
                head.rect.localPosition = tail.rect.localPosition + nextVector * cellSize;
                head.index = tail.index + (plus ? 1 : -1);
            }
            else
            {
                // The jump skipped every shown cell, so restart from the cell at the view's bottom
                // edge (plus) or top edge (minus); with a view bottom of 250 and a cell size of
                // 100, plus gives index 2 at y 200.
                int index = Mathf.FloorToInt((-moveRect.localPosition.y + heightOffset + (plus ? 0f : viewSize)) / cellSize);
                head.rect.localPosition = Vector3.up * (index * cellSize);
                head.index = index;
            }

            head.UpdateBeat();

            if (plus)
                showing.AddBack(showing.PopFront());
            else
                showing.AddFront(showing.PopBack());
        }

        beforePosition = moveRect.localPosition.y;
    }

    /// <summary>
    /// Strict overlap test: with a view of 0 to 1080, a cell starting exactly at 1080 counts as
    /// outside.
    /// </summary>
    private bool IsInside(RectTransform cell)
    {
        float viewMinDis = -moveRect.localPosition.y + heightOffset;
        float viewMaxDis = viewMinDis + viewSize;

        float noteMinDis = cell.localPosition.y;
        float noteMaxDis = noteMinDis + cellSize;

        return noteMinDis < viewMaxDis && noteMaxDis > viewMinDis;
    }

    public void UpdateBeatSnap()
    {
        foreach (var item in showing)
            item.UpdateBeat();
    }
}
