/*
 * Keeps a fixed pool of inactive copies for each effect prefab and hands them out. Spawn
 * reactivates the first inactive copy, and a copy rejoins its pool by deactivating itself when its
 * lifetime ends. Pools are keyed by each prefab's index in m_poolList.
 */
using UnityEngine;
using System.Collections.Generic;

public class EffectManager: NonPersistentSingleton<EffectManager> {

	[SerializeField] private List<Effect> m_poolList;
	[SerializeField] private List<int> m_poolCounts;
	Dictionary<int,List<Effect>> m_pool = new Dictionary<int, List<Effect>>();

	protected override void Awake ()
	{
		base.Awake();
		for(int i=0;i<m_poolList.Count;i++)
		{
			SetupPool(m_poolList[i]);
			// Fills pool i up to m_poolCounts[i]. Pool i is found by position, which matches
			// SetupPool's IndexOf key while each prefab is listed once.
			while(m_pool[i].Count<m_poolCounts[i])
			{
				Effect instance = Instantiate(m_poolList[i]);
				instance.transform.parent = transform;
				instance.gameObject.SetActive(false);
				m_pool[i].Add(instance);
			}
		}
	}

	public ProjectileEffect SpawnProjectile(ProjectileEffect effect, Vector3 start, Vector3 end)
	{
		Effect spawned = Spawn(effect,start);
		if(spawned){
			ProjectileEffect pe = spawned.GetComponent<ProjectileEffect>();
			SetupProjectile(pe,start,end);
			pe.Spawned();
			return pe;
		}
		return null;
	}
	void SetupProjectile(ProjectileEffect pe, Vector3 start, Vector3 end)
	{
		pe.SetPoints(start,end);
	}

	void SetupPool(Effect effect)
	{
		int index = m_poolList.IndexOf(effect);
		if(!m_pool.ContainsKey(index))
		{
			m_pool.Add(index,new List<Effect>());
		}
	}

	public Effect Spawn(Effect effect, Vector3 position)
	{
		int index = m_poolList.IndexOf(effect);
		foreach(Effect e in m_pool[index])
		{
			if(!e.gameObject.activeSelf)
			{
				Effect ret = e;
				// Pushes the effect toward the camera by Z_DEPTH, so (2,3,0) becomes (2,3,-5).
				ret.transform.position = position + new Vector3(0,0,-Effect.Z_DEPTH);
				ret.ResetLifetime();
				ret.gameObject.SetActive(true);
				ret.Spawned();
				return ret;
			}
		}
		// Every copy is in use and the pool never grows, so callers get null.
		return null;
	}
	public Effect SpawnExplosion(float explosionRadius, Effect effect, Vector3 position)
	{
		EventManager.Send<ExplosionOccuredEvent>(new ExplosionOccuredEvent{explosionRadius =explosionRadius});
		return Spawn(effect,position);
	}
}
