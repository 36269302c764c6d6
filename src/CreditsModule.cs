/*
 * Loads the patron list and the credits, groups credit names by role and lays roles out
 * alternately in a left and a right column, followed by a subscriber list split across both.
 * GetData must finish before SpawnEntries, because it fills patrons, which SpawnEntries reads.
 * Every spawned role and name Text is kept in spawnedTexts, which SearchCredits filters; matches
 * get one colour tag and the current match another, and GoUpSearch, GoDownSearch and GoToSelection
 * move between them, scroll to the current one and show its position in resultsText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

public class CreditsModule : EntriesModule<Credits.Entry>
{
	public enum CreditsType
	{
		LoK
	}

	public List<Text> spawnedTexts = new List<Text>();

	public CreditsType creditsType;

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
		// Layout sizing stays off until SpawnEntries has added every entry.
		contentSizeFitter.enabled = false;
	}

	private string GetURL()
	{
		string result = "";
		switch (creditsType)
		{
		case CreditsType.LoK:
			result = LauncherManager.instance.configData.LoKCreditsURL;
			break;
		}
		return result;
	}

	internal override async Task<Credits.Entry[]> GetData()
	{
		patrons = await Https.GetStringWebRequest(LauncherManager.instance.configData.LoKPatronsURL, true);
		return await Https.GetCredits(GetURL());
	}

	internal override void SpawnEntries(Credits.Entry[] creditsEntries)
	{
		// Names are grouped under their role, and each role's names keep their input order.
		Dictionary<string, List<string>> roles = new Dictionary<string, List<string>>();
		for (int i = 0; i < creditsEntries.Length; i++)
		{
			if (!roles.ContainsKey(creditsEntries[i].Role))
			{
				roles.Add(creditsEntries[i].Role, new List<string>());
			}
			roles[creditsEntries[i].Role].Add(creditsEntries[i].Name);
		}
		for (int j = 0; j < roles.Count; j++)
		{
			// Roles alternate columns: role 0 goes to entryHolder, role 1 to entryHolderRight,
			// role 2 back to entryHolder.
			SpawnRoleEntry(roles.ElementAt(j).Key, j % 2 == 0);
			List<string> names = roles.ElementAt(j).Value;
			for (int k = 0; k < names.Count; k++)
			{
				SpawnPerson(names[k], j % 2 == 0);
			}
		}
		if (patrons != "")
		{
			// Two blank rows and a Subscribers header are spawned in each column before the patron
			// lines.
			SpawnRoleEntry("", true);
			SpawnRoleEntry("", false);
			SpawnRoleEntry("Subscribers", true);
			SpawnRoleEntry("Subscribers", false);
			string[] lines = patrons.Split('\n');
			for (int l = 0; l < lines.Length; l++)
			{
				// Lines in the first half go to the right column, the rest to the left; with 5
				// lines the limit is 2.5, so indices 0 to 2 go right and 3 and 4 go left.
				if (l >= lines.Length * 0.5f)
				{
					SpawnPerson("", true).GetComponent<Text>().text += lines[l];
				}
				else
				{
					SpawnPerson("", false).GetComponent<Text>().text += lines[l];
				}
			}
		}
		contentSizeFitter.enabled = true;
	}

	public GameObject SpawnRoleEntry(string roleName, bool left)
	{
		// Role rows are 80 high and fade in over 0.15 seconds; adding them to spawnedTexts makes
		// role names searchable as well as people.
		GameObject entryObject = Instantiate(creditsRoleEntry.gameObject, left ? entryHolder : entryHolderRight);
		CanvasGroup canvasGroup = entryObject.GetComponent<CanvasGroup>();
		canvasGroup.alpha = 0f;
		canvasGroup.DOFade(1f, 0.15f);
		RectTransform entryRect = entryObject.GetComponent<RectTransform>();
		entryRect.sizeDelta = new Vector2(0f, 80f);
		entryRect.ForceUpdateRectTransforms();
		Text entryText = entryObject.GetComponent<Text>();
		entryText.text = roleName;
		spawnedTexts.Add(entryText);
		return entryObject;
	}

	public GameObject SpawnPerson(string personName, bool left)
	{
		GameObject entryObject = Instantiate(entryTemplate.gameObject, left ? entryHolder : entryHolderRight);
		CanvasGroup canvasGroup = entryObject.GetComponent<CanvasGroup>();
		canvasGroup.alpha = 0f;
		canvasGroup.DOFade(1f, 0.15f);
		RectTransform entryRect = entryObject.GetComponent<RectTransform>();
		entryRect.sizeDelta = new Vector2(0f, 35f);
		entryRect.ForceUpdateRectTransforms();
		Text entryText = entryObject.GetComponent<Text>();
		entryText.text = personName;
		spawnedTexts.Add(entryText);
		return entryObject;
	}

	public override void ClearEntries(bool instant, Action onComplete = null)
	{
		spawnedTexts.Clear();
		// Only the right column is cleared here, either at once or after a 0.15 second fade; the
		// base call receives the same instant and onComplete arguments.
		foreach (Transform transform in entryHolderRight)
		{
			if (instant)
			{
				Destroy(transform.gameObject);
			}
			else
			{
				transform.GetComponent<CanvasGroup>().DOFade(0f, 0.15f).OnComplete(delegate
				{
					Destroy(transform.gameObject);
				});
			}
		}
		base.ClearEntries(instant, onComplete);
	}

	public void GoUpSearch()
	{
		if (searchResults.Count <= 0)
		{
			return;
		}
		// The current match loses its highlight and returns to the plain match colour before the
		// index moves back, wrapping from 0 to the last match.
		searchResults[curSearchIndex].text = searchResults[curSearchIndex].text.Replace("<color=#ffff00ff>", "");
		searchResults[curSearchIndex].text = searchResults[curSearchIndex].text.Replace("<color=#CCC77F>", "");
		searchResults[curSearchIndex].text = searchResults[curSearchIndex].text.Replace("</color>", "");
		searchResults[curSearchIndex].text = "<color=#CCC77F>" + searchResults[curSearchIndex].text + "</color>";
		curSearchIndex--;
		if (curSearchIndex < 0)
		{
			curSearchIndex = searchResults.Count - 1;
		}
		GoToSelection();
	}

	public void GoDownSearch()
	{
		if (searchResults.Count <= 0)
		{
			return;
		}
		// Same as GoUpSearch, except the index moves forward and wraps from the last match to 0.
		searchResults[curSearchIndex].text = searchResults[curSearchIndex].text.Replace("<color=#ffff00ff>", "");
		searchResults[curSearchIndex].text = searchResults[curSearchIndex].text.Replace("<color=#CCC77F>", "");
		searchResults[curSearchIndex].text = searchResults[curSearchIndex].text.Replace("</color>", "");
		searchResults[curSearchIndex].text = "<color=#CCC77F>" + searchResults[curSearchIndex].text + "</color>";
		curSearchIndex++;
		if (curSearchIndex >= searchResults.Count)
		{
			curSearchIndex = 0;
		}
		GoToSelection();
	}

	public void SearchCredits(string text)
	{
		// Markup added by the previous search is removed first, so it never takes part in
		// matching.
		searchResults.ForEach(delegate(Text x)
		{
			x.text = x.text.Replace("<color=#ffff00ff>", "");
			x.text = x.text.Replace("<color=#CCC77F>", "");
			x.text = x.text.Replace("</color>", "");
		});
		if (string.IsNullOrEmpty(text))
		{
			resultsDisplayObj.gameObject.SetActive(false);
			return;
		}
		resultsDisplayObj.gameObject.SetActive(true);
		// Matching is case-insensitive, and results are ordered by world y from highest to lowest,
		// so index 0 is the topmost match.
		searchResults = spawnedTexts.Where(x => x.text.ToLower().Contains(text.ToLower())).OrderByDescending(x => x.transform.position.y).ToList();
		if (searchResults.Count > 0)
		{
			searchResults.ForEach(delegate(Text x)
			{
				x.text = "<color=#CCC77F>" + x.text + "</color>";
			});
			curSearchIndex = 0;
			GoToSelection();
			return;
		}
		// With no matches searchResults is empty, so GoUpSearch and GoDownSearch return at once.
		resultsText.text = "No results...";
	}

	public void GoToSelection()
	{
		resultsText.text = (curSearchIndex + 1) + "/" + searchResults.Count;
		searchResults[curSearchIndex].text = searchResults[curSearchIndex].text.Replace("<color=#CCC77F>", "");
		searchResults[curSearchIndex].text = searchResults[curSearchIndex].text.Replace("</color>", "");
		searchResults[curSearchIndex].text = "<color=#ffff00ff>" + searchResults[curSearchIndex].text + "</color>";
		// The content moves by the vertical gap between its own position and the target's, both in
		// the scroll rect's local space, less 10 units; clearing velocity stops scroll inertia
		// from moving it again.
		scrollRect.content.anchoredPosition = new Vector2(scrollRect.content.anchoredPosition.x, ((Vector2)scrollRect.transform.InverseTransformPoint(scrollRect.content.position) - (Vector2)scrollRect.transform.InverseTransformPoint(searchResults[curSearchIndex].transform.position)).y - 10f);
		scrollRect.velocity = Vector2.zero;
	}
}
