/*
 * Turns a list of auto-refill requests into paid delivery promises in one job. For each request it
 * prices the amount, tries to take that cost from the shared funds entity, and on success draws a
 * new id from the counter entity and appends a promise to the requesting entity's buffer. When
 * funds fall short it appends a problem entry to that entity instead, so a request ends as a
 * promise, a problem, or nothing when its cost rounds to zero.
 */
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;

using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using ProblemTypes = Dorredor.SimSpaceStation.Simulation.Data.Recipes.ProblemTypes;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources {
    [BurstCompile]
    public struct ExecuteAutoRefillRequestsJob : IJob {
        [ReadOnly] public NativeList<ResourceAutoRefillSystem.AutoRefillRequest> AutoRefillRequests;
        [ReadOnly] public NativeHashMap<byte, float> ResourcePrices;

        public float Now;
        public Entity PromiseIdCounter;
        public Entity FundsSingletonEntity;
        public BufferLookup<ResourceDeliveryPromiseElement> ResourceDeliveryPromisesLookup;
        public ComponentLookup<DeliveryIdCounter> DeliveryIdCounterLookup;
        public ComponentLookup<FundsSingleton> FundsSingletonLookup;
        public BufferLookup<RecipeProblemElement> RecipeProblemBufferLookup;

        public void Execute() {
            foreach (ResourceAutoRefillSystem.AutoRefillRequest request in AutoRefillRequests) {
                float price = ResourcePrices[request.Resource.ToNumber()];
                // The cast drops the fraction, so cost rounds down: 10.7 units at price 3 gives
                // 32.1, charged as 32.
                ulong cost = (ulong) (request.Amount * price);
                // A zero cost is skipped without a problem entry, so tiny requests or free
                // resources produce no promise at all.
                if (cost == 0) {
                    continue;
                }
                if (!FundsSingleton.TrySpendFunds(cost, FundsSingletonEntity, FundsSingletonLookup)) {
                    DynamicBuffer<RecipeProblemElement> problemBuffer = RecipeProblemBufferLookup[request.Entity];
                    problemBuffer.Add(new RecipeProblemElement {
                        Contents = new RecipeProblemElement.RecipeProblem {
                            Resource = request.Resource,
                            Reason = ProblemTypes.NotEnoughFundsToAutoRefillBuffer,
                        },
                    });
                    continue;
                }

                // Recomputes the amount from the truncated cost, so the promise holds only what
                // was paid for: 32 / 3 gives about 10.67 units, not 10.7.
                float amount = cost / price; // Reverse floor loss
                ResourceDeliveryPromiseId id = DeliveryIdCounter.GetNextId(
                    PromiseIdCounter,
                    DeliveryIdCounterLookup,
                    ResourceDeliveryPromiseIdType.AutoRefill
                );
                DynamicBuffer<ResourceDeliveryPromiseElement> promiseBuffer = ResourceDeliveryPromisesLookup[request.Entity];
                promiseBuffer.Add(new ResourceDeliveryPromiseElement {
                    Amount = amount,
                    Cost = cost,
                    Id = id,
                    OrderTime = Now,
                    Resource = request.Resource,
                    Entity = request.Entity,
                });
            }
        }
    }
}
