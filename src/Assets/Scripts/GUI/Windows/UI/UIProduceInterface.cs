/*
 * Drives the drag-to-produce panel for producer entities. SetTargets picks a Mode from the clicked
 * producer's state and gathers the producers that a drag may act on. SetUIInfo fills the panel for
 * that mode. DragHandle, given an object and a recipe id, either collects from the matching target
 * or starts a job on it, and ReciepeDragEnd starts any jobs queued during the drag. The producing
 * field carries the chosen item from the panel into those steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.Entities;

public class UIProduceInterface : UIFeedBase {
    public enum Mode {
        Timer,
        Collect,
        BeginJob
    }
    
    protected Mode mode;
    protected ItemData producing;
    
    [SerializeField]
    EntityCategory[] massSelectCategories = new EntityCategory[] { };

    protected override void SetTargets(Mimenia.SDK.Entities.EntityBase _entity) {
        var producer = (Mimenia.SDK.Entities.EntityProducer)_entity;
        if (producer.IsWorking()) {
            mode = Mode.Timer;
        } else {
            mode = producer.IsReady() ? Mode.Collect : Mode.BeginJob;
        }

        // Only a working producer whose category is not listed in massSelectCategories is handled
        // alone. Every other case selects all producers of the same category that share its
        // collector image.
        if (mode == Mode.Timer && !massSelectCategories.Contains(_entity.EntityData.Category)) {
            target = _entity;
            return;
        }
        var collectImage = _entity.GetSettings<Mimenia.SDK.Entities.ComponentJobQueueSettings>().CollectorImage;

        var entities = _entity.Controller.GetEntities(_entity.EntityData.Category);
        // Removal runs from the end so that RemoveAt does not shift entries not yet visited.
        for (var i = entities.Count - 1; i >= 0; i--) {
            var settings = entities[i].GetSettings<Mimenia.SDK.Entities.ComponentJobQueueSettings>();
            if (settings == null || settings.CollectorImage != collectImage) {
                entities.RemoveAt(i);
            }
        }

        // In Timer mode only working producers remain, ordered by distance from the clicked one.
        if (mode == Mode.Timer) {
            for (var i = entities.Count - 1; i >= 0; i--) {
                var pr = entities[i] as Mimenia.SDK.Entities.EntityProducer;
                if (pr == null || !pr.IsWorking()) {
                    entities.RemoveAt(i);
                }
            }
            GameCamera.instance.SortByDistance(entities, _entity.ViewObjectPosition);
        }
        // The clicked entity is moved to index 0, whatever its sorted position.
        entities.Remove(_entity);
        entities.Insert(0, _entity);
        
        targets = entities.ToArray();
    }

    protected override void SetUIInfo(ref FeedUIResult _info) {
        switch (mode) {
            case Mode.Timer:
                _info.ProgressbarTargets = targetJobs;
                break;
            case Mode.Collect:
                _info.HarvestSprite = targetJob.Settings.CollectorImage;
                break;
            case Mode.BeginJob:
                var recipes = targetJob.Settings.RecipeList;
                if (recipes.Count > 0) {
                    _info.Receipes = recipes;
                    // The first recipe is preselected as the item to produce.
                    producing = recipes[0].Item.Data;
                }
                break;
        }
        ShowPanel();
    }

    protected override bool DragHandle(GameObject _mouseObject, int _reciepeId) {
        producing = ItemDatabase.instance[_reciepeId];

        EntityView view;
        var barn = _mouseObject.GetComponent<FarmBarnAnimator>();
        if (barn != null) {
            // A barn maps to its owner's view, and a barn whose producer is not a target rejects
            // the drag.
            if (targets.IndexOf(barn.Owner.View.Entity as Mimenia.SDK.Entities.EntityProducer) < 0) {
                return false;
            }
            barn.MouseEnter(mode == Mode.BeginJob);
            view = barn.Owner.View;
        } else {
            view = _mouseObject.GetComponent<EntityView>();
        }
        if (view == null) {
            return false;
        }

        var producer = view.Entity as Mimenia.SDK.Entities.EntityProducer;
        // A producer already recorded with AddInCollectedItem is rejected, so one drag acts on it
        // only once.
        if (producer == null || targets.IndexOf(producer) < 0 || IsInCollectedItem(producer)) {
            return false;
        }
        
        switch (mode) {
            case Mode.Collect:
                if (producer.IsReady()) {
                    // A failed collect opens the storage extension window; both outcomes count as
                    // handled and return true.
                    if (producer.TryCollect()) {
                        HidePanelAndItems();
                        AddInCollectedItem(producer);
                    } else {
                        UIExtendStorageInterface.Show();
                    }
                    return true;
                }
                break;
            case Mode.BeginJob:
                if (producer.IsIdle()) {
                    HidePanelAndItems();
                    // An idle producer that cannot start the job now is added to the start queue
                    // with the item icon; ReciepeDragEnd starts that queue later.
                    if (producer.CanStartJob(producing)) {
                        producer.StartJob(producing);
                    } else {
                        StartQueueAdd(producer, producing.icon);
                    }
                    AddInCollectedItem(producer);
                    return true;
                }
                break;
        }
        
        return false;
    }

    protected override void ReciepeDragEnd() {
        if (startQueue != null) {
            StartQueueJobStart(producing.id);
            StartQueueClear();
        }
        base.ReciepeDragEnd();
    }
}
