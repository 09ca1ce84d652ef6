/*
 * A script segment for a keyed visual effect placed relative to contextual entities. Load reads
 * the effect key and the entity it attaches to. It reads a locator only when that entity type
 * supports one, then reads an optional source entity and source locator. CreatePlaybackSegment
 * passes all of these, with the actor, the target id and the target grid cell, to
 * PlaybackSegment_PlayEffect.
 */
using System.Collections.Generic;
using Prilalio.Json;

public class SkillScriptSegment_PlayEffect : SkillScriptSegment
{
    public override void CreatePlaybackSegment(string entityId, string targetId, int targetX, int targetZ, EntityVisualization visualization, Playback parent, List<Simulation.Consequence> consequences, int effectIdx, int hitIdx)
    {
        EntityPlayback owner = visualization.GetEntityPlayback( entityId );
        // targetX and targetZ are passed through unchanged, so the playback segment has both a
        // target id and a grid cell.
        PlaybackSegment effectSegment = new PlaybackSegment_PlayEffect( visualization, owner, entityId, targetId, targetX, targetZ, _effectKey, _entity, _locator, _sourceEntity, _sourceLocator );
        if ( effectSegment != null )
        {
            effectSegment.WaitMode = WaitMode;
            parent.AddSegment( effectSegment );
        }
    }

    public override void Load(JSONObject jsonObject, ref bool parsingError, ref string parsingErrorMessage)
    {
        // Get the effect key
        JSONParserHelper.TryParseField( jsonObject, "key", ref _effectKey, ref parsingError, ref parsingErrorMessage );
        
        // Get the effect entity that we're attached to and (possibly) a locator to use on that entity (Note: Ground and UIOverlay contexts don't support a locator so we need to check that)
        string contextStr = string.Empty;
        JSONParserHelper.TryParseField( jsonObject, "entity", ref contextStr, ref parsingError, ref parsingErrorMessage );
        _entity = EntityVisualizationHelpers.GetContextualEntityFromString( contextStr );
        // For Ground and UIOverlay, "locator" is not read and _locator keeps its enum default.
        if ( ContextualEntityTypeUsesLocator( _entity ) )
        {
            string locatorStr = string.Empty;
            JSONParserHelper.TryParseField( jsonObject, "locator", ref locatorStr, ref parsingError, ref parsingErrorMessage );
            _locator = EntityVisualizationHelpers.GetLocatorFromString( locatorStr );
        }

        // Get the source entity that the effect is from, if anyone
        {
            // A separate error flag and message mean that missing optional source fields never
            // mark the script as failed or add to its warning.
            bool   novalue_parsingError = false;
            string novalue_parsingErrorMessage = string.Empty;

            string sourceAttachmentName = string.Empty;
            JSONParserHelper.TryParseField( jsonObject, "sourceEntity", ref sourceAttachmentName, ref novalue_parsingError, ref novalue_parsingErrorMessage );
            _sourceEntity = EntityVisualizationHelpers.GetContextualEntityFromString( sourceAttachmentName );

            string sourceLocatorStr = string.Empty;
            JSONParserHelper.TryParseField( jsonObject, "sourceLocator", ref sourceLocatorStr, ref novalue_parsingError, ref novalue_parsingErrorMessage );
            _sourceLocator = EntityVisualizationHelpers.GetLocatorFromString( sourceLocatorStr );
        }
    }
    
    private bool ContextualEntityTypeUsesLocator(EntityVisualization.ContextualEntity entity)
    {
        // Starts as true, so every contextual entity except the two listed below reads a locator.
        bool usesLocator = true;

        switch (entity)
        {
            case EntityVisualization.ContextualEntity.Ground:
            case EntityVisualization.ContextualEntity.UIOverlay:
            usesLocator = false;
            break;
        }

        return usesLocator;
    }

    private EntityVisualization.ContextualEntity _entity;
    private Tank.Locator _locator;
    private EntityVisualization.ContextualEntity _sourceEntity;
    private Tank.Locator _sourceLocator;
    private string _effectKey = string.Empty;
}
