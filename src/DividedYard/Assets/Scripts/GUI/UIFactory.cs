/*
 * Runs the window of a production building, built on UIFarm. When the producer is ready the window
 * is in Collect mode and covers every producer that has a job queue, with the clicked one first.
 * Otherwise it is in BeginJob mode: it listens to the job queue events, keeps TaskPanel up to date
 * and starts a job when a recipe is dragged far enough. In BeginJob mode OnOpen zooms the camera
 * in and stores the old zoom, and OnClose restores it through the GUI queue.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using EntityBusiness = Mimenia.SDK.Entities.EntityProducer;

public class UIFactory : UIFarm
{
    public TaskPanel TaskPanel;
    public Text attentionText;

    private EntityBusiness _factory = null;

    private Vector3 startPosition;

    protected override void ReciepeDragStart(int _reciepeId)
    {
        // The base drag start runs only for a ready producer; the start point and recipe are
        // always recorded.
        if (((EntityProducer)target).IsReady())
            base.ReciepeDragStart(_reciepeId);

        startPosition = Mimenia.SDK.Input.mousePosition;
        producing = ItemDatabase.instance[_reciepeId];
    }

    protected override void ReciepeDragEnd()
    {
        // In Collect mode, ending any drag closes the window.
        if (mode == Mode.Collect)
        {
            Close(false);
            return;
        }

        // Drags shorter than 64 units are ignored.
        if (Vector2.Distance(startPosition, Mimenia.SDK.Input.mousePosition) < 64f)
        {
            return;
        }

        // A job starts only for a producer that is idle and has nothing ready to collect.
        if (_factory != null && _factory.IsIdle() && !_factory.IsReady())
        {
            _factory.StartJob(producing);
            TaskPanel.Refresh();
        }
    }

    protected override void SetUIInfo(ref FeedUIResult _info)
    {
        if (((EntityProducer)target).IsReady())
        {
            _info.HarvestSprite = target.GetSettings<ComponentJobQueueSettings>().CollectorImage;
            mode = Mode.Collect;
        }
        else
        {
            mode = Mode.BeginJob;
            List<ItemCraftData> _recipeList = targetJob.Settings.RecipeList;
            if (_recipeList.Count > 0)
            {
                _info.Receipes = _recipeList;
            }
        }

        _info.UpgradeButtonTarget = targetJob;
        ShowPanel();
    }

    protected override void SetTargets(EntityBase _entity)
    {
        if (((EntityProducer)_entity).IsReady())
        {
            var entities = _entity.Player.Entities.GetEntities(typeof(EntityProducer));
            // Iterates backwards so RemoveAt does not skip entries; producers without job queue
            // settings are dropped.
            for (int i = entities.Count - 1; i >= 0; i--)
            {
				var settings = entities[i].GetSettings<ComponentJobQueueSettings>();
                if(settings == null)
                    entities.RemoveAt(i);
            }
            // Remove then Insert leaves the clicked entity once, at the front: [A, B without
            // settings, C] with C clicked becomes [C, A].
            entities.Remove(_entity);
            entities.Insert(0, _entity);
            targets = entities.ToArray();
            UpdateUI(false);
        }
        else
        {
            target = _entity;
            ComponentJobQueueData _jobData = target.GetData<ComponentJobQueueData>();
            _jobData.OnDropUpdate += JobOnOnDropUpdate;
            _jobData.OnProduceBegin += JobOnOnProduceBegin; 
            // Finish uses the same handler as begin, so the panel is rebuilt on both events.
            _jobData.OnProduceFinish += JobOnOnProduceBegin;
            _factory = target as EntityBusiness;

            TaskPanel.Init(_jobData);
			attentionText.enabled = _factory != null && _factory.IsReady();
        }
    }

    private void JobOnOnDropUpdate(ComponentJobQueueData componentJobQueueData)
    {
        if (_factory == null)
        {
            _factory = componentJobQueueData.Entity as EntityBusiness;
        }

        if (_factory == null)
            return;

        attentionText.enabled = _factory.IsReady();
    }

    private void JobOnOnProduceBegin(ComponentJobQueueData componentJobQueueData, EntityJob entityJob)
    {
        // Events from another producer are ignored once a factory is set.
        if (_factory == null || componentJobQueueData.Entity == _factory)
            TaskPanel.Init(componentJobQueueData);
    }

    public override void OnOpen()
    {
        if (!_factory.IsReady())
        {
            // The zoom before the change is kept for OnClose; -1 means there is nothing to
            // restore.
            lastZoom = GameCamera.instance.zoom;
            GameCamera.instance.Zoom(GameCamera.ZoomLevel.DEFAULT);
            TaskPanel.Open();
        }
        else
        {
            lastZoom = -1;
        }

        base.OnOpen();

        // A ready producer gets no upgrade button.
        if (lastZoom == -1 && upgradeButton != null)
        {
            upgradeButton.gameObject.SetActive(false);
        }
    }

    public override bool Open(EntityBase _entity)
    {
        if (((EntityProducer)_entity).IsReady())
            Settings = WindowSettings.HideDarkBack | WindowSettings.UseTransparentBack;
        else
            Settings =  WindowSettings.UseTransparentBack | WindowSettings.HideMainUI | WindowSettings.UseVignetteBack;

        // OnOpen reads _factory, so it is set here.
        _factory = _entity as EntityBusiness;

        return base.Open(_entity);
    }

    protected override bool DragHandle(GameObject _mouseObject, int receipeId)
    {
        EntityView _entity = _mouseObject.GetComponent<EntityView>();

        if (_entity == null)
            return false;

        // In BeginJob mode no drop is handled here; only Collect mode passes valid entity drops to
        // the base.
        if (mode == Mode.BeginJob)
        {
            return false;
        }
        return base.DragHandle(_mouseObject, receipeId);
    }

    public override void OnClose()
    {
        if (targetJob != null)
        {
            targetJob.OnDropUpdate -= JobOnOnDropUpdate;
            targetJob.OnProduceBegin -= JobOnOnProduceBegin;
            targetJob.OnProduceFinish -= JobOnOnProduceBegin;
        }
        TaskPanel.Close();
        _factory = null;
        base.OnClose();
        if (lastZoom >= 0)
        {
            // Copied to a local so the queued callback keeps the zoom after lastZoom is reset to
            // -1.
            float zm = lastZoom;
            GUIManager.Instance.CallInQueue(typeof(UIFeedBase), false, () =>
            {
                GameCamera.instance.Zoom(zm);
            }, true, true, true);
            lastZoom = -1;
        }
    }
}
