/*
 * Runs the villa scene as a Manager variant that seats each dog at a random villa spot. The
 * constructor fills a pool of 18 spot types: 10 VillaHouse, 3 VillaHouseFront and 5 VillaPool.
 * CreateDog draws one spot at random and removes it from the pool. It then dresses the dog, places
 * it and records the villa as its work place. RestoreDogs creates the main dog and one dog per
 * visit-list id, and Update refreshes every visitor's parameters once a second.
 */
using System.Collections.Generic;
using UnityEngine;


public class VillaManager : Manager
{
    /// <summary>
    /// Each created dog uses up one entry, so the main dog and all visitors together can take at
    /// most 18 spots.
    /// </summary>
    private List<Territory.Type> unused;
    private float update_count = 0f;
    
    public VillaManager()
    {
        var list = new List<Territory.Type>();
        list.Add(Territory.Type.VillaHouse);
        list.Add(Territory.Type.VillaHouse);
        list.Add(Territory.Type.VillaHouse);
        list.Add(Territory.Type.VillaHouse);
        list.Add(Territory.Type.VillaHouse);
        list.Add(Territory.Type.VillaHouse);
        list.Add(Territory.Type.VillaHouse);
        list.Add(Territory.Type.VillaHouse);
        list.Add(Territory.Type.VillaHouse);
        list.Add(Territory.Type.VillaHouse);
        list.Add(Territory.Type.VillaHouseFront);
        list.Add(Territory.Type.VillaHouseFront);
        list.Add(Territory.Type.VillaHouseFront);
        list.Add(Territory.Type.VillaPool);
        list.Add(Territory.Type.VillaPool);
        list.Add(Territory.Type.VillaPool);
        list.Add(Territory.Type.VillaPool);
        list.Add(Territory.Type.VillaPool);
        unused = list;
    }

    public override Territory GetDefaultTerritory()
    {
        return GetTerritory(Territory.Type.VillaHouse);
    }


    protected override Character CreateDog(int id)
    {
        CharacterVilla dog = CharacterVilla.Create(this, Character.Type.Dog, id);
        // Random.Range on ints excludes the maximum, so index always falls within the pool while
        // it has entries.
        int index = Random.Range(0, unused.Count);
        dog.SetTerritory(GetTerritory(unused[index]));
        dog.AddClothesHead(data.worker[id].clothes.head);
        dog.AddClothesTops(data.worker[id].clothes.tops);
        dog.AddClothesBottoms(data.worker[id].clothes.bottoms);
        dog.SetGraphics();
        unused.RemoveAt(index);
        SetFirstPos(dog);
        data.SetWorkPlace(id, Data.ePlace.VILLA_AREA);
        return dog;
    }

    protected override void SetAppearRoute(Character dog)
    {
        dog.SetPurposePos(Target.Purpose.Wagon);
        dog.SetPurpose(Target.Purpose.Villa);
    }

    protected override void RestoreDogs()
    {
        main_dog = CreateDog(data.main_id);
        main_dog.name = "main_" + main_dog.name;
        for (var index = 0; index < data.villa_data.visit_list.Count; index++)
        {
            dogs.Add(CreateDog(data.villa_data.visit_list[index]));
        }

    }

    void Update()
    {
        BackKey();
        SetOrderInLayer();
        update_count += Time.deltaTime;
        // update_count restarts at 0 rather than carrying over the extra time, so the interval is
        // at least one second.
        if (update_count >= 1f)
        {
            UpdataMotivation();
            update_count = 0f;
        }
    }

    void UpdataMotivation()
    {
        for (var index = 0; index < data.villa_data.visit_list.Count; index++)
        {
            var villa_id = data.villa_data.visit_list[index];
            ParttimeManager.UpdataParameterVilla(villa_id);
        }
    }

    /// <summary>
    /// Adds one more dog and takes a spot from the same shared pool.
    /// </summary>
    public Character VillaInDogs(int id)
    {
        return CreateDog(id);
    }

}
