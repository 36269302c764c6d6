/*
 * Shows one news item with title, text and date, expands or collapses on click and opens its link.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class NewsEntry : EntryModule
{
	public Sprite oddSprite;

	public Sprite evenSprite;

	public bool opened = false;

	public Image dropdownImage;

	public Text titleText;

	public Text entryText;

	public Text dateText;

	public RectTransform rectTransform;

	public Button hyperLink;

	private string url;

	public void Click()
	{
		opened = !opened;
		// Opening sizes the row to the text height plus 120, closing returns it to 80, over 0.4
		// seconds; the arrow turns to 90 or -90 degrees.
		rectTransform.DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, opened ? entryText.rectTransform.sizeDelta.y + 120f : 80f), 0.4f);
		dropdownImage.transform.DORotate(new Vector3(0f, 0f, opened ? 90 : -90), 0.1f);
	}

	public void Hyperlink()
	{
		Application.OpenURL(url);
	}

	private void Start()
	{
		GetComponent<Image>().sprite = transform.GetSiblingIndex() % 2 != 0 ? evenSprite : oddSprite;
	}

	public void Show(News.Entry entry)
	{
		url = entry.URL;
		// The link button shows only when the entry has a URL.
		if (string.IsNullOrEmpty(url))
		{
			hyperLink.gameObject.SetActive(false);
		}
		else
		{
			hyperLink.gameObject.SetActive(true);
		}
		titleText.text = entry.Title;
		entryText.text = entry.Description;
		dateText.text = entry.Date;
	}
}
