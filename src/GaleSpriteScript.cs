/*
 * Relays named event calls from this sprite object to the GaleLogic instance in gale_logic,
 * passing integer arguments through unchanged.
 */
using UnityEngine;

public class GaleSpriteScript : MonoBehaviour {
    /// <summary>
    /// Every forwarder dereferences this reference without a null check, so it must be set before
    /// any event fires.
    /// </summary>
    public GaleLogic gale_logic;

    // -------------------------------------------------------------------------
    // Send events back to the Logic script
    // -------------------------------------------------------------------------

    private void _EventBackToDefault() {
        gale_logic._EventBackToDefault();
    }

    private void _EventThrow() {
        gale_logic._EventThrow();
    }

    private void _EventAttackFinished(int next_action) {
        gale_logic._EventAttackFinished(next_action);
    }

    private void _EventEarlyComboOpportunity() {
        gale_logic._EventEarlyComboOpportunity();
    }

    private void _EventActivateAttackHitbox(int hitbox_type) {
        gale_logic._EventActivateAttackHitbox(hitbox_type);
    }

    private void _EventFootStep(int footstep_intensity) {
        gale_logic._EventFootStep(footstep_intensity);
    }

    /// <summary>
    /// The integer argument is discarded, since the logic call takes none.
    /// </summary>
    private void _EventWaterWade(int unused_variable) {
        gale_logic._EventWaterWade();
    }
}
