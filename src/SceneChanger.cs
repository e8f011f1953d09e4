/*
 * Editor tools, each run from the component's context menu, that restructure a hierarchy rooted at
 * ObjcetToPut. They move matching children of the donor objects under it, lift grandchildren up to
 * sit beside their former parent, rename or destroy its direct children by name substring, strip
 * colliders and animators through its whole subtree, and nudge listed transforms along z. Most
 * methods read ObjcetToPut, so it must be assigned first. Methods that reparent or destroy gather
 * their targets into a list before changing anything, because editing the hierarchy while indexing
 * childCount would shift indices and skip children.
 */
using System.Collections.Generic;
using UnityEngine;

public class SceneChanger : MonoBehaviour
{
    public Transform ObjcetToPut;
    public Transform donorObject;
    
    public List<Transform> donorsObjects;
    public List<string> nameOfObjectToFind;

    public string nameToChange; public string necessaryName;
    
    public string nameToDelete;

    public List<MeshRenderer> roadParts;

    public List<Transform> listToSet;
    [ContextMenu("FindAndChangeParent")]
    public void FindAndChangeParent() 
    {
        List<Transform> transforms = new List<Transform>();
        for (int i = 0; i < donorsObjects.Count; i++)
        {
            Transform donor = donorsObjects[i];
            for(int j = 0; j < donor.childCount; j++)
            {
                // A child is taken if its name contains any entry of nameOfObjectToFind as a
                // case-sensitive substring.
                if (IsObjectNecessary(donor.GetChild(j).name))
                    transforms.Add(donor.GetChild(j));
            }
            
        }
        // Reparenting only after every donor is scanned keeps each donor's child indices stable
        // during the scan.
        foreach (var item in transforms)
        {
            item.SetParent(ObjcetToPut);
        }
    }
    bool IsObjectNecessary(string name)
    {
        for(int i = 0; i < nameOfObjectToFind.Count; i++)
        {
            if (name.Contains(nameOfObjectToFind[i]))
                return true;
        }
        return false;
    }

    [ContextMenu("ChangeTransformOrder")]
    public void ChangeTransformOrder() 
    {
        List<Transform> transforms = new List<Transform>();
        for (int i = 0; i < ObjcetToPut.childCount; i++)
        {
            // Only children that have children of their own are processed, and leaf children stay
            // where they are.
            if (ObjcetToPut.GetChild(i).childCount > 0)
                transforms.Add(ObjcetToPut.GetChild(i));
        }
        foreach (var item in transforms)
        {
            ChangeTransformSublimIndex(item);
        }
    }
    public void ChangeTransformSublimIndex(Transform tr)
    {
        if(tr.childCount > 0)
        {
            List<Transform> transforms = new List<Transform>();
            // The sibling index is read at call time, so it already reflects any earlier moves
            // made by ChangeTransformOrder.
            int IndexOfTarget = tr.GetSiblingIndex();
            for (int i = 0; i < tr.childCount; i++)
            {
                transforms.Add(tr.GetChild(i));
            }
            foreach (var item in transforms)
            {
                // Each grandchild goes right after the previous one. For example, tr at index 2
                // with two children puts them at 3 and 4, and later siblings shift down.
                IndexOfTarget++;
                item.SetParent(ObjcetToPut);
                item.SetSiblingIndex(IndexOfTarget);
            }
        }
    }
    [ContextMenu("ChangeNamesInTransform")]
    public void ChangeNamesInTransform() 
    {
        for (int i = 0; i < ObjcetToPut.childCount; i++)
        {
            if (ObjcetToPut.GetChild(i).name.Contains(nameToChange))
                ObjcetToPut.GetChild(i).name = necessaryName;
        }
    }
    [ContextMenu("DeleteInHierarchy")]
    public void DeleteInHierarchy() 
    {
        List<Transform> transforms = new List<Transform>();
        for (int i = 0; i < ObjcetToPut.childCount; i++)
        {
            if (ObjcetToPut.GetChild(i).name.Contains(nameToDelete))
                transforms.Add(ObjcetToPut.GetChild(i));
        }
        while(transforms.Count > 0)
        {
            Transform toDelete = transforms[0];
            transforms.Remove(toDelete);
            // DestroyImmediate removes the object at once, which edit-mode tools need.
            DestroyImmediate(toDelete.gameObject);
        }
    }

    [ContextMenu("RemoveColliderRecursively")]
    public void RemoveColliderRecursively()
    { 
        RemoveCollider(ObjcetToPut);
    }
    [ContextMenu("RemoveAnimatorRecursively")]
    public void RemoveAnimatorRecursively()
    {
        RemoveAnimator(ObjcetToPut);
    }
    public void RemoveCollider(Transform transformToTurnOff)
    {
        // GetComponent returns only one collider, so any further colliders on the same object
        // remain.
        Collider col = transformToTurnOff.GetComponent<Collider>();
        if(col != null)
        DestroyImmediate(col);
        for (int i = 0; i < transformToTurnOff.childCount; i++)
        {
            RemoveCollider(transformToTurnOff.GetChild(i));
        }
    }
    public void RemoveAnimator(Transform transformToTurnOff)
    {
        Animator animator = transformToTurnOff.GetComponent<Animator>();
        if (animator != null)
            DestroyImmediate(animator);
        for (int i = 0; i < transformToTurnOff.childCount; i++)
        {
            RemoveAnimator(transformToTurnOff.GetChild(i));
        }
    }
    
    [ContextMenu("SetPositions")]
    public void SetPositions()
    {
        for (int i = 0; i < listToSet.Count; i++)
        {
            // Each run adds 0.005 to the world z position, so repeated runs accumulate.
            listToSet[i].transform.position = new Vector3(listToSet[i].transform.position.x,
                listToSet[i].transform.position.y,
                listToSet[i].transform.position.z + 0.005f);
        }
    }

}
