using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// Holds the quests defined in Data/questdata.json (keyed by quest id, each with its objectives'
/// verb, noun and target) and the player's progress on them. perform moves the matching
/// objectives on, tells the listeners of each quest it completes, and saves the whole progress
/// under player_data.quests; sync reads that back.
/// </summary>
public class QuestManager
{
	public delegate void QuestListener(string eventType, Quest quest);

	public class Quest
	{
		public enum UpdateType
		{
			Increment,
			Assign
		}

		public JsonData data;
		public bool completed;
		public Dictionary<string, int> current;

		public Quest(JsonData data)
		{
			this.data = data;
		}
	}

	private Dictionary<string, Quest> _quests;
	private List<QuestListener> _listeners;

	public QuestManager(JsonData questDefinitions)
	{
		_quests = new Dictionary<string, Quest>();
		_listeners = new List<QuestListener>();
		if(questDefinitions != null)
		{
			foreach(string id in questDefinitions.Keys)
			{
				_quests[id] = new Quest(questDefinitions[id]);
			}
		}
		resetAllQuests();
	}

	public void addListener(QuestListener listener)
	{
		_listeners.Add(listener);
	}

	public Quest getQuest(string questID)
	{
		return _quests.ContainsKey(questID) ? _quests[questID] : null;
	}

	/// <summary>
	/// A quest is complete when every objective has reached its target. "complete" is sent once,
	/// when a call that updates the quest gets it there; its counters keep counting afterwards.
	/// </summary>
	public void perform(string verb, string noun, int amount, Quest.UpdateType type)
	{
		foreach(Quest quest in _quests.Values)
		{
			bool matched = false;
			bool complete = true;
			foreach(string objID in quest.data["objectives"].Keys)
			{
				JsonData objective = quest.data["objectives"][objID];
				if(objective["verb"].ToString() == verb && objective["noun"].ToString() == noun)
				{
					quest.current[objID] = (type == Quest.UpdateType.Increment) ? quest.current[objID] + amount : amount;
					matched = true;
				}
				complete = complete && quest.current[objID] >= int.Parse(objective["target"].ToString());
			}

			if(matched && complete && !quest.completed)
			{
				quest.completed = true;
				for(int i = 0; i < _listeners.Count; ++i)
				{
					_listeners[i]("complete", quest);
				}
			}
		}

		// copyData replaces nested tables whole, so the whole quests table is written each time.
		Hashtable quests = new Hashtable();
		foreach(KeyValuePair<string, Quest> pair in _quests)
		{
			Hashtable objectives = new Hashtable();
			foreach(KeyValuePair<string, int> objective in pair.Value.current)
			{
				objectives[objective.Key] = Utils.Hash("current", objective.Value);
			}
			quests[pair.Key] = Utils.Hash("completed", pair.Value.completed ? "true" : "false", "accepted", "true", "objectives", objectives);
		}
		Game.instance.persistence.saveDataToServer("player_data", Utils.Hash("quests", quests));
	}

	/// <summary>
	/// Restores the saved progress without sending events. Null, or the {"reset":"true"} that a
	/// game reset writes, leaves every quest at the start.
	/// </summary>
	public void sync(JsonData savedQuests)
	{
		resetAllQuests();
		foreach(KeyValuePair<string, Quest> pair in _quests)
		{
			if(Utils.doesJsonContainsKey(savedQuests, pair.Key))
			{
				JsonData saved = savedQuests[pair.Key];
				pair.Value.completed = bool.Parse(saved["completed"].ToString());
				foreach(string objID in saved["objectives"].Keys)
				{
					pair.Value.current[objID] = int.Parse(saved["objectives"][objID]["current"].ToString());
				}
			}
		}
	}

	public void resetAllQuests()
	{
		foreach(Quest quest in _quests.Values)
		{
			quest.completed = false;
			quest.current = new Dictionary<string, int>();
			foreach(string objID in quest.data["objectives"].Keys)
			{
				quest.current[objID] = 0;
			}
		}
	}
}
