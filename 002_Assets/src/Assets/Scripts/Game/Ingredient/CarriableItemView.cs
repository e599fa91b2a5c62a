/*
 * A generic view for carriable items. It resolves its model lazily from ItemsDefinitions by a
 * serialized id and spawns instances from the Resources prefab at the model's ItemPrefabPath. It
 * raises OnCarried or OnDropped when Carried or Dropped is called. The non-generic subclass fixes
 * T to CarriableItem and skips the cast.
 */
using UnityEngine;

/// <summary>
/// View for an item that can be carried.
/// </summary>
public class CarriableItemView<T> : DraggableObject, ICarriableView, IViewBase<T> where T : CarriableItem
{
    public delegate void CarryHandler();

    public bool PreventFromCarrying { get; set; }
    public Vector3 carriedOffset;
    public Vector3 carriedEulerAngles;

    public event CarryHandler OnCarried, OnDropped;
    protected T m_model;

    [SerializeField]
    protected string m_modelId;

    public virtual T Model
    {
        get
        {
            if (m_model == null)
            {
                // The model is looked up on first access and then cached. A non-null result that
                // is not a T makes the cast throw InvalidCastException.
                m_model = (T)ItemsDefinitions.GetInstance().GetCarriableItem(ModelId);
            }
            return m_model;
        }
    }

    public string ModelId {
        get {
            return m_modelId;
        }
        set {
            m_modelId = value;
        }
    }   

    public static CarriableItemView<T> Create(T model)
    {
        // The model argument is used only to find the prefab path. The new instance still resolves
        // its own model from its serialized ModelId.
        var prefab = Resources.Load<CarriableItemView<T>>(model.ItemPrefabPath);
        return Instantiate<CarriableItemView<T>>(prefab);
    }

    public static CarriableItemView<T> Create(T model, Vector3 position, Quaternion rotation)
    {
        // Position and rotation are applied after instantiation, overriding the prefab's
        // transform.
        var instance = Create(model);
        instance.transform.position = position;
        instance.transform.rotation = rotation;
        return instance;
    }

    public void Carried()
    {
        if (OnCarried != null)
        {
            OnCarried();
        }
    }

    public void Dropped()
    {
        if (OnDropped != null)
        {
            OnDropped();
        }
    }
}

public class CarriableItemView : CarriableItemView<CarriableItem>
{
    public override CarriableItem Model
    {
        get
        {
            if (m_model == null)
            {
                // The same lazy lookup as the base class, without the cast, because T is
                // CarriableItem here.
                m_model = ItemsDefinitions.GetInstance().GetCarriableItem(ModelId);
            }
            return m_model;
        }
    }
}
