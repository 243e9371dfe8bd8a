-- The table function FN_RecipeCategoryChildren(@Id): every category under @Id, at any depth.
-- Stood in as a view of (Id, RecipeCategoryId) pairs; FROM FN_RecipeCategoryChildren(5) reads its rows with Id = 5.
CREATE VIEW FN_RecipeCategoryChildren AS
WITH RECURSIVE Children(Id, RecipeCategoryId) AS (
    SELECT ParentId, RecipeCategoryId FROM RecipeCategories WHERE ParentId IS NOT NULL
    UNION
    SELECT Children.Id, c.RecipeCategoryId FROM RecipeCategories c JOIN Children ON c.ParentId = Children.RecipeCategoryId
)
SELECT Id, RecipeCategoryId FROM Children
