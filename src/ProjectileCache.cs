/*
 * Pools projectile instances per prefab, keyed by the prefab's index in m_poolList. Spawn reuses
 * the first inactive instance under the given parent, or instantiates and records a new one. An
 * instance counts as free whenever its object is inactive.
 */
using System.Collections.Generic;
using UnityEngine;
using ShipBuilding.Projectiles;

public class ProjectileCache:NonPersistentSingleton<ProjectileCache>
{
    [SerializeField]
    List<Projectile> m_poolList;
    
    /* projectileID, ProjectileInstances*/
    private Dictionary<int,List<Projectile>> m_pool = new Dictionary<int,List<Projectile>>();


    public Projectile Spawn(Projectile projectile,Transform parent)
    {
        // AssertPool adds a prefab missing from m_poolList to it, so each prefab has its own pool.
        AssertPool(projectile);
        // The index stays stable because this class only appends to the list.
        int projectileID = m_poolList.IndexOf(projectile);

        foreach(Projectile proj in m_pool[projectileID]) {
            if(!proj.gameObject.activeSelf) { 
                proj.transform.parent = parent;
                proj.gameObject.SetActive(true);
                return proj;
            }
        }

        Projectile instance = Object.Instantiate(projectile);
        instance.transform.parent = parent;
        // Recorded so it can be reused once deactivated.
        m_pool[projectileID].Add(instance);
        return instance;
    }

    private void AssertPool(Projectile projectile)
    {
        if(!m_poolList.Contains(projectile)) {
            m_poolList.Add(projectile);
        }
        int projectileID = m_poolList.IndexOf(projectile);

        if(!m_pool.ContainsKey(projectileID)) {
            m_pool.Add(projectileID,new List<Projectile>());
        }
    }

}
