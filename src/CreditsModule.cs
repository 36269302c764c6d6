using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Credits list split across two columns: role groups alternate left and right, followed by a
/// subscribers section whose lines are halved between the columns.
/// </summary>
public class CreditsModule : EntriesModule<Credits.Entry>
{
	public enum CreditsType
	{
		LoK
	}

	public List<Text> spawnedTexts = new List<Text>();

	public CreditsModule.CreditsType creditsType;

	public EntryModule creditsRoleEntry;

	public Transform entryHolderRight;

	public string patrons;

	public ScrollRect scrollRect;

	public ContentSizeFitter contentSizeFitter;

	public GameObject resultsDisplayObj;

	public Text resultsText;

	private List<Text> searchResults = new List<Text>();

	public int curSearchIndex;

	private void Awake()
	{
		resultsDisplayObj.gameObject.SetActive(false);
		// The size fitter stays off while entries spawn and is enabled only after SpawnEntries
		// finishes, so layout is recomputed once.
		contentSizeFitter.enabled = false;
	}

	private string GetURL()
	{
		string result = "";
		switch (creditsType)
		{
		case CreditsModule.CreditsType.LoK:
			result = LauncherManager.instance.configData.LoKCreditsURL;
			break;
		}
		return result;
	}

	internal override async Task<Credits.Entry[]> GetData()
	{
		// Patrons text is fetched before the credits; if it comes back empty the subscribers
		// section is skipped.
		patrons = await Https.GetStringWebRequest(LauncherManager.instance.configData.LoKPatronsURL, true);
		return await Https.GetCredits(GetURL());
	}

	internal override void SpawnEntries(Credits.Entry[] newsEntries)
	{
		// Names are grouped by role in first-seen order; a repeated role appends to the existing
		// group rather than adding a new heading.
		Dictionary<string, List<string>> dictionary = new Dictionary<string, List<string>>();
		for (int i = 0; i < newsEntries.Length; i++)
		{
			if (!dictionary.ContainsKey(newsEntries[i].Role))
			{
				dictionary.Add(newsEntries[i].Role, new List<string>());
			}
			dictionary[newsEntries[i].Role].Add(newsEntries[i].Name);
		}
		for (int j = 0; j < dictionary.Count; j++)
		{
			// Even-indexed roles go to the left column and odd ones to the right, so roles 0, 2, 4
			// sit left and 1, 3 sit right.
			SpawnRoleEntry(dictionary.ElementAt(j).Key, j % 2 == 0);
			List<string> value = dictionary.ElementAt(j).Value;
			for (int k = 0; k < value.Count; k++)
			{
				SpawnPerson(value[k], j % 2 == 0);
			}
		}
		if (patrons != "")
		{
			// Blank and heading rows are spawned in pairs so both columns stay level before the
			// subscriber names start.
			SpawnRoleEntry("", true);
			SpawnRoleEntry("", false);
			SpawnRoleEntry("Subscribers", true);
			SpawnRoleEntry("Subscribers", false);
			string[] array = patrons.Split(new char[]
			{
				'\n'
			});
			for (int l = 0; l < array.Length; l++)
			{
				// Lines in the first half go to the right column and the rest to the left. With 5
				// lines, indices 0 to 2 satisfy l < 2.5 and go right, while 3 and 4 go left.
				if ((float)l >= (float)array.Length * 0.5f)
				{
					this.SpawnPerson("", true).GetComponent<Text>().text += array[l];
				}
				else
				{
					this.SpawnPerson("", false).GetComponent<Text>().text += array[l];
				}
			}
		}
		contentSizeFitter.enabled = true;
	}

	public GameObject SpawnRoleEntry(string roleName, bool left)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.creditsRoleEntry.gameObject, left ? this.entryHolder : this.entryHolderRight);
		CanvasGroup component = gameObject.GetComponent<CanvasGroup>();
		component.alpha = 0f;
		component.DOFade(1f, 0.15f);
		RectTransform component2 = gameObject.GetComponent<RectTransform>();
		// The width of 0 relies on the parent layout to stretch the row; the height of 80
		// separates headings from 35-unit name rows.
		component2.sizeDelta = new Vector2(0f, 80f);
		component2.ForceUpdateRectTransforms();
		Text component3 = gameObject.GetComponent<Text>();
		component3.text = roleName;
		// Every spawned text is recorded so that search can scan both columns.
		this.spawnedTexts.Add(component3);
		return gameObject;
	}

	public GameObject SpawnPerson(string personName, bool left)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.entryTemplate.gameObject, left ? this.entryHolder : this.entryHolderRight);
		CanvasGroup component = gameObject.GetComponent<CanvasGroup>();
		component.alpha = 0f;
		component.DOFade(1f, 0.15f);
		RectTransform component2 = gameObject.GetComponent<RectTransform>();
		component2.sizeDelta = new Vector2(0f, 35f);
		component2.ForceUpdateRectTransforms();
		Text component3 = gameObject.GetComponent<Text>();
		component3.text = personName;
		this.spawnedTexts.Add(component3);
		return gameObject;
	}

	public override void ClearEntries(bool instant, Action onComplete = null)
	{
		// Only the right column is cleared here; the left holder is left to the base
		// implementation.
		this.spawnedTexts.Clear();
		foreach (Transform transform in this.entryHolderRight)
		{
			if (instant)
			{
				UnityEngine.Object.Destroy(transform.gameObject);
			}
			else
			{
				transform.GetComponent<CanvasGroup>().DOFade(0f, 0.15f).OnComplete(delegate
				{
					UnityEngine.Object.Destroy(transform.gameObject);
				});
			}
		}
		base.ClearEntries(instant, onComplete);
	}

	public void GoUpSearch()
	{
		if (this.searchResults.Count <= 0)
		{
			return;
		}
		// All colour tags are stripped from the current result and it is rewrapped in the dim
		// colour, so only one result is bright yellow at a time.
		this.searchResults[this.curSearchIndex].text = this.searchResults[this.curSearchIndex].text.Replace("<color=#ffff00ff>", "");
		this.searchResults[this.curSearchIndex].text = this.searchResults[this.curSearchIndex].text.Replace("<color=#CCC77F>", "");
		this.searchResults[this.curSearchIndex].text = this.searchResults[this.curSearchIndex].text.Replace("</color>", "");
		this.searchResults[this.curSearchIndex].text = "<color=#CCC77F>" + this.searchResults[this.curSearchIndex].text + "</color>";
		this.curSearchIndex--;
		if (this.curSearchIndex < 0)
		{
			// Moving up from the first result wraps around to the last one.
			this.curSearchIndex = this.searchResults.Count - 1;
		}
		this.GoToSelection();
	}

	public void GoDownSearch()
	{
		if (this.searchResults.Count <= 0)
		{
			return;
		}
		this.searchResults[this.curSearchIndex].text = this.searchResults[this.curSearchIndex].text.Replace("<color=#ffff00ff>", "");
		this.searchResults[this.curSearchIndex].text = this.searchResults[this.curSearchIndex].text.Replace("<color=#CCC77F>", "");
		this.searchResults[this.curSearchIndex].text = this.searchResults[this.curSearchIndex].text.Replace("</color>", "");
		this.searchResults[this.curSearchIndex].text = "<color=#CCC77F>" + this.searchResults[this.curSearchIndex].text + "</color>";
		this.curSearchIndex++;
		if (this.curSearchIndex >= this.searchResults.Count)
		{
			// Moving down from the last result wraps around to the first one.
			this.curSearchIndex = 0;
		}
		this.GoToSelection();
	}

	public void SearchCredits(string text)
	{
		// Highlights from the previous search are removed before the list is rebuilt; otherwise
		// stale tags would stay in the texts.
		this.searchResults.ForEach(delegate(Text x)
		{
			x.text = x.text.Replace("<color=#ffff00ff>", "");
			x.text = x.text.Replace("<color=#CCC77F>", "");
			x.text = x.text.Replace("</color>", "");
		});
		if (string.IsNullOrEmpty(text))
		{
			this.resultsDisplayObj.gameObject.SetActive(false);
			return;
		}
		this.resultsDisplayObj.gameObject.SetActive(true);
		// Matching is case-insensitive. Matches are ordered by highest world y first, so results
		// run top to bottom regardless of column. Because the tags were stripped above, the colour
		// tags themselves cannot match.
		this.searchResults = (from item in (from item in this.spawnedTexts
		where item.text.ToLower().Contains(text.ToLower())
		select item).OrderByDescending((Text x) => x.transform.position.y)
		select item).ToList<Text>();
		if (this.searchResults.Count > 0)
		{
			this.searchResults.ForEach(delegate(Text x)
			{
				x.text = "<color=#CCC77F>" + x.text + "</color>";
			});
			this.curSearchIndex = 0;
			this.GoToSelection();
			return;
		}
		// The results panel stays visible with a message, and searchResults is now empty, so up
		// and down do nothing.
		this.resultsText.text = "No results...";
	}

	public void GoToSelection()
	{
		this.resultsText.text = string.Concat(new object[]
		{
			this.curSearchIndex + 1,
			"/",
			this.searchResults.Count
		});
		this.searchResults[this.curSearchIndex].text = this.searchResults[this.curSearchIndex].text.Replace("<color=#CCC77F>", "");
		this.searchResults[this.curSearchIndex].text = this.searchResults[this.curSearchIndex].text.Replace("</color>", "");
		this.searchResults[this.curSearchIndex].text = "<color=#ffff00ff>" + this.searchResults[this.curSearchIndex].text + "</color>";
		// The content is scrolled so the selected text sits 10 units below the top of the view.
		// The offset is measured in the scroll rect's local space.
		this.scrollRect.content.anchoredPosition = new Vector2(this.scrollRect.content.anchoredPosition.x, ((Vector2)this.scrollRect.transform.InverseTransformPoint(this.scrollRect.content.position) - (Vector2)this.scrollRect.transform.InverseTransformPoint(this.searchResults[this.curSearchIndex].transform.position)).y - 10f);
		// Velocity is zeroed so inertia does not carry the view past the target.
		this.scrollRect.velocity = Vector2.zero;
	}
}
