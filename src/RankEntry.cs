using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RankEntry : EntryModule, IPointerEnterHandler
{
    public Image icon;

    public PatronAdModule adModule;

    public Ranks.Entry rank;

    public Animator animator;

    public bool hovering;

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hovering over an icon shows the ad module's panel for that rank index.
        adModule.Display(rank.RankIndex);
    }

    private void Start()
    {
        icon.sprite = rank.sprite;
    }

    private void Update()
    {
        // The animator is fed the hovering flag every frame; PatronAdModule.Display sets it.
        animator.SetBool("hovering", hovering);
    }
}
